using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CloudStore.Server;
using Telmeria.WS;
using Thrift.Transport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hubic.Tests
{
    /// <summary>
    /// Test helper: the server stand-in in this process, and the program started as a person starts it, with its own
    /// HOME, driven through the MonoMac stand-in's console and read through the lines it prints.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly StoreServer Server;
        public readonly string Home = NewFolder();
        public readonly string Data = NewFolder();
        private readonly List<string> lines = new List<string>();
        private int cursor;
        private Process app;

        public AppSession(long quota = 1L << 30, bool unlimited = false)
        {
            Server = new StoreServer(FreePort(), Data, quota, unlimited);
            Server.Start();
            Directory.CreateDirectory(ConfDir);
            File.WriteAllText(Path.Combine(ConfDir, "options.json"), "{\"serverUrl\":\"" + Server.BaseUrl + "\"}");
        }

        public string ConfDir => Path.Combine(Home, ".config/hubiC");

        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "cloudstore-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Makes an account on the server (not activated) and returns a client signed in to it.</summary>
        public HubicClient NewAccount(string email, string password = "secret1")
        {
            HubicClient client = new HubicClient(Server.BaseUrl);
            client.CreateAccount(email, "Ann", "Lee", password, "FR", "en");
            client.Login(email, password);
            return client;
        }

        public void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/CloudStore.app/Contents/MonoBundle/CloudStore.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["HOME"] = Home;
            // A locale with no region: the user's region is none of the countries the wizard offers.
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            cursor = 0;
            lock (lines)
            {
                lines.Clear();
            }
            app = Process.Start(info);
            app.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            app.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add("[err] " + e.Data); } };
            app.BeginOutputReadLine();
            app.BeginErrorReadLine();
        }

        /// <summary>Signs in through the wizard and stops at the folder step.</summary>
        public void SignIn(string email, string password = "secret1")
        {
            Expect("window shown: CloudStore");
            Do("click introNextStepButton");
            Do("type authenticationEmailField " + email);
            Do("type authenticationPasswordField " + password);
            Do("click authenticationConnectButton");
            Expect("view shown: syncFolderView");
        }

        /// <summary>Signs in and finishes the wizard with the given folder: the first pass follows.</summary>
        public void SignInWithFolder(string email, string folder)
        {
            SignIn(email);
            Do("click syncFolderAdvancedConfigurationButton");
            Do("click syncFolderButton");
            Do("pick " + folder);
            Do("click syncFolderNextButton");
            Expect("view shown: SlideshowView");
        }

        /// <summary>Opens a Thrift socket to the program's IPC server, which starts on its own thread.</summary>
        public static TSocket OpenIpc(int port = 7911)
        {
            for (int i = 0; ; i++)
            {
                TSocket socket = new TSocket("localhost", port);
                try
                {
                    socket.Open();
                    return socket;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Lets the program finish what a worker thread hands to the main thread after a sheet.</summary>
        public void Settle()
        {
            Thread.Sleep(1000);
        }

        /// <summary>Waits for a pass: the status icon animates, then rests.</summary>
        public void WaitForPass()
        {
            Expect("status icon: status_icon_synced1.status.png");
            Expect("status icon: status_icon.status.png", 60);
        }

        public void Do(string command)
        {
            app.StandardInput.WriteLine(command);
            app.StandardInput.Flush();
        }

        /// <summary>Waits for a printed line holding the text, after the last one expected, and returns it.</summary>
        public string Expect(string text, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    for (; cursor < lines.Count; cursor++)
                    {
                        if (lines[cursor].Contains(text))
                        {
                            return lines[cursor++];
                        }
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new Xunit.Sdk.XunitException("Not printed: " + text + "\n" + string.Join("\n", lines));
                    }
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>Asks for a field's value through the console's show command.</summary>
        public string Show(string name)
        {
            Do("show " + name);
            string line = Expect("[ui] " + name + " = ");
            return line.Substring(line.IndexOf(" = ") + 3);
        }

        public int Count(string text)
        {
            lock (lines)
            {
                return lines.Count(l => l.Contains(text));
            }
        }

        public void WaitForExit()
        {
            Assert.True(app.WaitForExit(20000), "the program did not end");
        }

        public void Dispose()
        {
            if (app != null && !app.HasExited)
            {
                app.Kill();
                app.WaitForExit();
            }
            Server.Stop();
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CloudStore.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }
}
