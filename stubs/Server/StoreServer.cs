// Stands in for the cloud service's web API: accounts, files, quota, publications, greeting, bug reports and slideshow over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStore.Server
{
    public class StoreServer
    {
        class Account
        {
            public string Email, FirstName, LastName, Password, Country, Language, Token, Code;
            public bool Activated;
        }

        class Publication
        {
            public string Id, Email, Path;
        }

        class Refusal : Exception
        {
            public int Status;
            public string Name;

            public Refusal(int status, string name, string message) : base(message)
            {
                Status = status;
                Name = name;
            }
        }

        readonly int port;
        readonly string dataDir;
        readonly long quota;
        readonly bool unlimited;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Account> accounts;
        readonly List<Publication> publications;

        public string BaseUrl => "http://127.0.0.1:" + port + "/";

        public StoreServer(int port, string dataDir, long quota, bool unlimited)
        {
            this.port = port;
            this.dataDir = Path.GetFullPath(dataDir);
            this.quota = quota;
            this.unlimited = unlimited;
            Directory.CreateDirectory(Data("agreements"));
            if (!File.Exists(Data("agreements", "default.txt")))
                File.WriteAllText(Data("agreements", "default.txt"), "CloudStore terms of use\n\nYou keep the rights on the files you store. "
                    + "You keep your password secret and store nothing unlawful. Anyone holding a published link can download the published file.\n");
            accounts = new Dictionary<string, Account>(Load<Dictionary<string, Account>>("accounts.json") ?? new Dictionary<string, Account>(),
                StringComparer.OrdinalIgnoreCase);
            publications = Load<List<Publication>>("publications.json") ?? new List<Publication>();
        }

        public static void Main(string[] args)
        {
            int port = 8290;
            string data = "server-data";
            long quota = 25L << 30;
            bool unlimited = false;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--quota": quota = long.Parse(args[++i]); break;
                    case "--unlimited": unlimited = true; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            new StoreServer(port, data, quota, unlimited).Start();
            new ManualResetEvent(false).WaitOne();
        }

        public void Start()
        {
            listener.Prefixes.Add(BaseUrl);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("listening on " + BaseUrl);
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            var res = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            object answer;
            int status = 200;
            try
            {
                lock (this)
                    answer = Route(context.Request, res, path);
            }
            catch (Exception e)
            {
                var r = e as Refusal ?? new Refusal(500, "UnknownError", e.Message);
                status = r.Status;
                answer = new { error = r.Name, message = r.Message };
            }
            Console.WriteLine(context.Request.HttpMethod + " " + path + " " + status);
            try
            {
                res.StatusCode = status;
                byte[] body = answer as byte[];
                if (answer is string text)
                {
                    body = Encoding.UTF8.GetBytes(text);
                    res.ContentType = "text/plain; charset=utf-8";
                }
                else if (body == null)
                {
                    body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    res.ContentType = "application/json; charset=utf-8";
                }
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
            catch (Exception)
            {
            }
        }

        object Route(HttpListenerRequest req, HttpListenerResponse res, string path)
        {
            var query = HttpUtility.ParseQueryString(req.Url.Query);
            var stream = new MemoryStream();
            req.InputStream.CopyTo(stream);
            byte[] raw = stream.ToArray();
            JObject json = null;
            JObject Body()
            {
                try
                {
                    return json = json ?? JObject.Parse(raw.Length == 0 ? "{}" : Encoding.UTF8.GetString(raw));
                }
                catch (JsonException)
                {
                    throw Invalid("body");
                }
            }
            string Arg(string name) => (string)Body()[name] ?? "";
            string root = req.Url.GetLeftPart(UriPartial.Authority) + "/";
            Account account;
            string file;
            switch (req.HttpMethod + " " + path)
            {
                case "POST account/create":
                    foreach (var field in new[] { "email", "firstName", "lastName", "password", "country", "language" })
                        if (Arg(field).Trim() == "")
                            throw Invalid(field);
                    if (!IsEmail(Arg("email")))
                        throw Invalid("email");
                    if (Arg("password").Length < 6)
                        throw Invalid("password");
                    if (!Regex.IsMatch(Arg("country"), "^[A-Za-z]{2}$"))
                        throw Invalid("country");
                    if (accounts.ContainsKey(Arg("email")))
                        throw new Refusal(409, "UserAlreadyExist", "An account already exists for " + Arg("email"));
                    account = new Account
                    {
                        Email = Arg("email"), FirstName = Arg("firstName"), LastName = Arg("lastName"), Password = Arg("password"),
                        Country = Arg("country").ToUpperInvariant(), Language = Arg("language"), Token = NewId(), Code = NewId()
                    };
                    accounts[account.Email] = account;
                    Save("accounts.json", accounts);
                    ActivationMail(account, root);
                    return new { };
                case "POST account/login":
                    accounts.TryGetValue(Arg("email"), out account);
                    if (account == null || account.Password != Arg("password"))
                        throw new Refusal(401, "BadIdentifiers", "Wrong e-mail or password");
                    return new { token = account.Token, activated = account.Activated };
                case "POST account/recover":
                    if (!IsEmail(Arg("email")))
                        throw Invalid("email");
                    if (!accounts.TryGetValue(Arg("email"), out account))
                        throw new Refusal(404, "UnknownUser", "No account for " + Arg("email"));
                    Mail(account, "recovery", "Your CloudStore password", "Your password is: " + account.Password + "\nSign in at " + root + "app");
                    return new { };
                case "POST account/activation":
                    ActivationMail(Auth(req), root);
                    return new { };
                case "GET activate":
                    account = accounts.Values.FirstOrDefault(a => a.Code == query["code"])
                        ?? throw new Refusal(404, "NotFound", "Unknown activation code");
                    account.Activated = true;
                    Save("accounts.json", accounts);
                    return "Account activated";
                case "GET agreements":
                    file = Data("agreements", query["country"] + ".txt");
                    if (!Regex.IsMatch(query["country"] ?? "", "^[A-Za-z]{2}$") || !File.Exists(file))
                        file = Data("agreements", "default.txt");
                    return new { agreements = new[] { File.ReadAllText(file) } };
                case "GET quota":
                    return new { used = Used(Auth(req)), total = quota, unlimited };
                case "GET greeting":
                    var greeting = Load<JObject>("greeting.json");
                    if (greeting != null && greeting["message"] == null)
                        greeting = (JObject)(greeting[query["version"] ?? ""] ?? greeting["*"]);
                    return greeting ?? new JObject();
                case "POST bugreport":
                    Body()["received"] = DateTime.UtcNow;
                    Directory.CreateDirectory(Data("bugreports"));
                    File.WriteAllText(Data("bugreports", Directory.GetFiles(Data("bugreports")).Length + 1 + ".json"), json.ToString());
                    return new { };
                case "GET slideshow/manifest":
                    return new { images = Pngs().Select(f => new { url = root + "slideshow/" + Uri.EscapeDataString(Path.GetFileName(f)), time = 5.0 }) };
                case "GET files":
                    account = Auth(req);
                    return new
                    {
                        files = Files(account).Select(f => new
                        {
                            path = f.Substring(Root(account).Length + 1),
                            size = new FileInfo(f).Length,
                            md5 = Md5(File.ReadAllBytes(f))
                        }).OrderBy(f => f.path, StringComparer.Ordinal)
                    };
                case "GET file":
                    file = FilePath(Auth(req), query["path"]);
                    if (!File.Exists(file))
                        throw NotFound(query["path"]);
                    return File.ReadAllBytes(file);
                case "PUT file":
                    account = Auth(req);
                    file = FilePath(account, query["path"]);
                    if (Directory.Exists(file))
                        throw Invalid("path");
                    long needed = Used(account) - (File.Exists(file) ? new FileInfo(file).Length : 0) + raw.Length;
                    if (!unlimited && needed > quota)
                        throw new Refusal(507, "QuotaExceeded", "Quota exceeded: " + needed + " bytes needed, " + quota + " allowed");
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, raw);
                    return new { md5 = Md5(raw) };
                case "DELETE file":
                    account = Auth(req);
                    file = FilePath(account, query["path"]);
                    if (!File.Exists(file))
                        throw NotFound(query["path"]);
                    File.Delete(file);
                    for (var dir = Path.GetDirectoryName(file); dir != Root(account) && !Directory.EnumerateFileSystemEntries(dir).Any(); dir = Path.GetDirectoryName(dir))
                        Directory.Delete(dir);
                    if (publications.RemoveAll(p => p.Email == account.Email && p.Path == query["path"]) > 0)
                        Save("publications.json", publications);
                    return new { };
                case "POST publish":
                    account = Auth(req);
                    file = FilePath(account, Arg("path"));
                    if (!account.Activated)
                        throw new Refusal(403, "AccountNotActivated", "The account " + account.Email + " is not activated");
                    if (!File.Exists(file))
                        throw NotFound(Arg("path"));
                    if (publications.Any(p => p.Email == account.Email && p.Path == Arg("path")))
                        throw new Refusal(409, "AlreadyPublished", Arg("path") + " is already published");
                    var publication = new Publication { Id = NewId(), Email = account.Email, Path = Arg("path") };
                    publications.Add(publication);
                    Save("publications.json", publications);
                    return new { url = root + "p/" + publication.Id };
                case "POST unpublish":
                    account = Auth(req);
                    if (publications.RemoveAll(p => p.Email == account.Email && p.Path == Arg("path")) == 0)
                        throw new Refusal(404, "NotPublished", Arg("path") + " is not published");
                    Save("publications.json", publications);
                    return new { };
                case "GET publications":
                    account = Auth(req);
                    return new { publications = publications.Where(p => p.Email == account.Email).Select(p => new { path = p.Path, url = root + "p/" + p.Id }) };
                case "GET app":
                    return "CloudStore web app: your files are reachable through the CloudStore client.\n";
                // Always answers that this is the latest version, whatever the client sends.
                case "GET upgrade":
                    return "CloudStore upgrade: this is the latest version.\n";
            }
            if (req.HttpMethod == "GET" && path.StartsWith("slideshow/"))
            {
                file = Pngs().FirstOrDefault(f => Path.GetFileName(f) == path.Substring(10));
                if (file != null)
                {
                    res.ContentType = "image/png";
                    return File.ReadAllBytes(file);
                }
            }
            if (req.HttpMethod == "GET" && path.StartsWith("p/"))
            {
                var publication = publications.FirstOrDefault(p => p.Id == path.Substring(2));
                if (publication != null)
                {
                    res.ContentType = MimeMapping.GetMimeMapping(publication.Path);
                    return File.ReadAllBytes(Path.Combine(Root(accounts[publication.Email]), publication.Path));
                }
            }
            throw new Refusal(404, "NotFound", "Nothing at " + req.HttpMethod + " " + path);
        }

        Account Auth(HttpListenerRequest req)
        {
            string token = req.Headers["X-Auth-Token"];
            return accounts.Values.FirstOrDefault(a => token != null && a.Token == token)
                ?? throw new Refusal(401, "Unauthorized", "Unauthorized");
        }

        static Refusal Invalid(string field) => new Refusal(400, "InvalidParam", "Invalid parameter: " + field);

        static Refusal NotFound(string path) => new Refusal(404, "NotFound", "No file " + path);

        static bool IsEmail(string email) => Regex.IsMatch(email, @"^[^@\s/\\]+@[^@\s/\\]+\.[^@\s/\\]+$");

        static string NewId() => Guid.NewGuid().ToString("N");

        static string Md5(byte[] data) => string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));

        string Data(params string[] parts) => Path.Combine(new[] { dataDir }.Concat(parts).ToArray());

        string Root(Account account) => Data("files", account.Email.ToLowerInvariant());

        string FilePath(Account account, string path)
        {
            if (string.IsNullOrEmpty(path) || path.Split('/').Any(s => s == "" || s == "." || s == ".."))
                throw Invalid("path");
            return Path.Combine(Root(account), path);
        }

        IEnumerable<string> Files(Account account) =>
            Directory.Exists(Root(account)) ? Directory.GetFiles(Root(account), "*", SearchOption.AllDirectories) : new string[0];

        long Used(Account account) => Files(account).Sum(f => new FileInfo(f).Length);

        IEnumerable<string> Pngs() => Directory.Exists(Data("slideshow"))
            ? Directory.GetFiles(Data("slideshow"), "*.png").OrderBy(f => f, StringComparer.Ordinal) : new string[0];

        void ActivationMail(Account account, string root) => Mail(account, "activation", "Activate your CloudStore account",
            "Hello " + account.FirstName + ",\n\nOpen this link to activate your CloudStore account:\n" + root + "activate?code=" + account.Code);

        void Mail(Account account, string kind, string subject, string text)
        {
            Directory.CreateDirectory(Data("mails"));
            File.WriteAllText(Data("mails", Directory.GetFiles(Data("mails")).Length + 1 + "-" + kind + "-" + account.Email + ".txt"),
                "To: " + account.Email + "\nSubject: " + subject + "\n\n" + text + "\n");
        }

        T Load<T>(string name) => File.Exists(Data(name)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(Data(name))) : default(T);

        void Save(string name, object value) => File.WriteAllText(Data(name), JsonConvert.SerializeObject(value, Formatting.Indented));
    }
}
