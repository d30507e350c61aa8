/*
 * JSON client for the storage service. Each public method builds a query under baseUrl and goes
 * through Call, which sends an optional body as JSON and parses the answer as an object, or
 * through Send directly for raw file bytes. Send adds the token once Login has set it and converts
 * every WebException into a WebServiceException. An error response's JSON "error" field becomes
 * the status and its "message" the text. A failure with no response becomes Timeout or
 * ConnectionFailure, statuses on which the synchronizer decides whether to end a pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telmeria.WS
{
    public class HubicClient
    {
        private readonly string baseUrl;

        public string Token { get; set; }

        public HubicClient(string baseUrl)
        {
            // Normalized to exactly one trailing slash, so a base ending in "api//" becomes "api/"
            // and queries are appended directly.
            this.baseUrl = baseUrl.TrimEnd('/') + "/";
        }

        public void CreateAccount(string email, string firstName, string lastName, string password, string country, string language)
        {
            Call("POST", "account/create", new { email, firstName, lastName, password, country, language });
        }

        public string Login(string email, string password)
        {
            // The token is stored before returning, so every later call sends it.
            return Token = (string)Call("POST", "account/login", new { email, password })["token"];
        }

        public void RecoverPassword(string email)
        {
            Call("POST", "account/recover", new { email });
        }

        public void ResendActivation()
        {
            Call("POST", "account/activation", new { });
        }

        public List<string> GetAgreements(string country)
        {
            return Call("GET", "agreements?country=" + Uri.EscapeDataString(country))["agreements"].ToObject<List<string>>();
        }

        public Quota GetQuota()
        {
            return Call("GET", "quota").ToObject<Quota>();
        }

        public Greeting GetGreeting(string version)
        {
            JObject greeting = Call("GET", "greeting?version=" + Uri.EscapeDataString(version));
            // An empty JSON object means no greeting and is returned as null.
            return greeting.HasValues ? greeting.ToObject<Greeting>() : null;
        }

        public void SendBugReport(string app, string version, string organization, List<string> entries)
        {
            Call("POST", "bugreport", new { app, version, organization, entries });
        }

        public string SlideshowManifestUrl(string language)
        {
            // Only builds the URL; no request is made.
            return baseUrl + "slideshow/manifest?lang=" + Uri.EscapeDataString(language);
        }

        public List<RemoteFile> ListFiles()
        {
            return Call("GET", "files")["files"].ToObject<List<RemoteFile>>();
        }

        public byte[] Download(string path)
        {
            // File content skips Call because it isn't JSON; the answer is the raw bytes.
            return Send("GET", "file?path=" + Uri.EscapeDataString(path), null, null);
        }

        public string Upload(string path, byte[] data)
        {
            byte[] answer = Send("PUT", "file?path=" + Uri.EscapeDataString(path), data, "application/octet-stream");
            // The upload answer is JSON carrying the server's md5 for the stored content.
            return (string)JObject.Parse(Encoding.UTF8.GetString(answer))["md5"];
        }

        public void Delete(string path)
        {
            Call("DELETE", "file?path=" + Uri.EscapeDataString(path));
        }

        public string Publish(string path)
        {
            return (string)Call("POST", "publish", new { path })["url"];
        }

        public void Unpublish(string path)
        {
            Call("POST", "unpublish", new { path });
        }

        public Dictionary<string, string> ListPublications()
        {
            return Call("GET", "publications")["publications"].ToDictionary(p => (string)p["path"], p => (string)p["url"]);
        }

        private JObject Call(string method, string query, object body = null)
        {
            // With no body, Send writes no request body and the content type is unused.
            byte[] data = body == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            return JObject.Parse(Encoding.UTF8.GetString(Send(method, query, data, "application/json")));
        }

        private byte[] Send(string method, string query, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + query);
            request.Method = method;
            // A null proxy bypasses any system-configured proxy.
            request.Proxy = null;
            if (Token != null)
            {
                request.Headers["X-Auth-Token"] = Token;
            }
            try
            {
                if (body != null)
                {
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                {
                    return ReadAll(response);
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                // An unparsable error body becomes an empty object, so TryParse fails, the status
                // stays at the enum's default and the message falls back to the WebException text.
                JObject error;
                try
                {
                    error = JObject.Parse(Encoding.UTF8.GetString(ReadAll(e.Response)));
                }
                catch (JsonException)
                {
                    error = new JObject();
                }
                WebserviceStatus status;
                Enum.TryParse((string)error["error"], out status);
                throw new WebServiceException(status, (string)error["message"] ?? e.Message);
            }
            catch (WebException e)
            {
                // With no response, only a timeout is told apart; every other transport failure
                // becomes ConnectionFailure.
                throw new WebServiceException(e.Status == WebExceptionStatus.Timeout ? WebserviceStatus.Timeout : WebserviceStatus.ConnectionFailure, e.Message);
            }
        }

        /// <summary>
        /// Reads the whole response into memory; used for both success and error bodies.
        /// </summary>
        private static byte[] ReadAll(WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
