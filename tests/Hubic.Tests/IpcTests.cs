using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Telmeria.WS;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Xunit;

namespace Hubic.Tests
{
    /// <summary>The Finder extension's calls on 7911, its icon refreshes on 7912, publication and notifications.</summary>
    public class IpcTests
    {
        /// <summary>
        /// FinderHandler records each path the program asks to refresh. The list is locked because
        /// the Thrift server thread adds to it while the test thread reads it.
        /// </summary>
        private class FinderHandler : HubiCFinder.Iface
        {
            public readonly List<string> Paths = new List<string>();

            public bool refreshIconAtPath(string path)
            {
                lock (Paths) Paths.Add(path);
                return true;
            }
        }

        /// <summary>
        /// Each call gets its own socket, and OpenIpc retries up to 50 times, 200 ms apart, while
        /// the program's IPC server is not yet listening. Calls that return nothing are wrapped to
        /// return 0 so they fit this Func-based helper.
        /// </summary>
        private static T Ipc<T>(Func<HubiCParent.Client, T> call)
        {
            TSocket socket = AppSession.OpenIpc();
            try
            {
                return call(new HubiCParent.Client(new TBinaryProtocol(socket)));
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// a.txt is put on the server before the program starts, so the first pass downloads it;
        /// the helper returns its local path.
        /// </summary>
        private static string SignedInAndSynchronized(AppSession s, HubicClient client, string folder)
        {
            client.Upload("a.txt", new byte[] { 1 });
            s.Start();
            s.SignInWithFolder("ann@example.com", folder);
            s.WaitForPass();
            return Path.Combine(folder, "a.txt");
        }

        [Fact]
        public void StatusOverlayAndFolderAnswerTheFinder()
        {
            using (AppSession s = new AppSession())
            {
                string folder = AppSession.NewFolder();
                string file = SignedInAndSynchronized(s, s.NewAccount("ann@example.com"), folder);
                string changed = Path.Combine(folder, "changed.txt");
                // changed.txt is written after the pass, so the program reports it as not yet
                // synchronized.
                File.WriteAllText(changed, "not yet synchronized");
                string resources = AppSession.Root + "/src/bin/CloudStore.app/Contents/Resources/";

                HubiCFileStatus status = Ipc(c => c.getFileStatus(file));
                Assert.Equal(HubiCFileSyncStatus.SYNCHRONIZED, status.SyncStatus);
                Assert.True(status.CanBePublished);
                Assert.False(status.IsPublished);
                Assert.Equal(HubiCFileSyncStatus.UNSYNCHRONIZED, Ipc(c => c.getFileStatus(changed)).SyncStatus);
                // A path outside the synchronized folder gives UNKNOWN status and an empty overlay
                // path.
                Assert.Equal(HubiCFileSyncStatus.UNKNOWN, Ipc(c => c.getFileStatus("/elsewhere/x.txt")).SyncStatus);
                Assert.Equal(resources + "finder_sync.ico", Ipc(c => c.getOverlayPathForFile(file)));
                Assert.Equal(resources + "finder_unsync.ico", Ipc(c => c.getOverlayPathForFile(changed)));
                Assert.Equal("", Ipc(c => c.getOverlayPathForFile("/elsewhere/x.txt")));
                Assert.Equal(folder, Ipc(c => c.getSynchronizedFolder()));
                Assert.Equal(resources + "folder.icns", Ipc(c => c.getCustomImageForSynchronizedFolder()));
            }
        }

        [Fact]
        public void PublicationThroughTheFinderNotifiesAndRefreshesIcons()
        {
            FinderHandler finder = new FinderHandler();
            // The HubiCFinder server is started on a background thread before the program
            // launches, so refresh calls made during the first pass are received.
            TSimpleServer finderServer = new TSimpleServer(new HubiCFinder.Processor(finder), new TServerSocket(new TcpListener(IPAddress.Loopback, 7912)));
            new Thread(finderServer.Serve) { IsBackground = true }.Start();
            using (AppSession s = new AppSession())
            {
                string file = SignedInAndSynchronized(s, s.NewAccount("ann@example.com"), AppSession.NewFolder());
                Assert.Contains(file, finder.Paths);

                // NewAccount does not activate the account, so the first publish only gives a
                // warning. The console command "notification" is then followed by a note that the
                // activation e-mail was sent again.
                Ipc(c => { c.publish(file); return 0; });
                s.Expect("notification Warning: CloudStore | Your account is not activated");
                s.Do("notification");
                s.Expect("notification Info: ann@example.com | The activation e-mail has been sent again.");
                // The last activation mail by file name in the server's "mails" folder is read,
                // and the first http URL in it is fetched to activate the account.
                string mail = Directory.GetFiles(Path.Combine(s.Data, "mails"), "*-activation-*").OrderBy(f => f).Last();
                string link = Regex.Match(File.ReadAllText(mail), @"http://\S+").Value;
                new WebClient().DownloadString(link);

                // Publishing, publishing again, unpublishing and unpublishing again each print
                // their own notification. While published, the URL serves the one-byte file;
                // afterwards it is an empty string.
                Ipc(c => { c.publish(file); return 0; });
                s.Expect("notification Info: CloudStore | a.txt is now published.");
                string url = Ipc(c => c.getPublicationUrl(file));
                Assert.Equal(new byte[] { 1 }, new WebClient().DownloadData(url));
                Assert.True(Ipc(c => c.getFileStatus(file)).IsPublished);
                Ipc(c => { c.publish(file); return 0; });
                s.Expect("notification Warning: CloudStore | a.txt is already published.");
                Ipc(c => { c.unpublish(file); return 0; });
                s.Expect("notification Info: CloudStore | a.txt is no longer published.");
                Ipc(c => { c.unpublish(file); return 0; });
                s.Expect("notification Warning: CloudStore | a.txt is not published.");
                Assert.Equal("", Ipc(c => c.getPublicationUrl(file)));
                // This is a lower bound: refreshes of a.txt from the first pass and from the
                // publication changes add up to at least five.
                lock (finder.Paths) Assert.True(finder.Paths.Count(p => p == file) >= 5);
            }
            finderServer.Stop();
        }

        /// <summary>
        /// No HubiCFinder server is started in this test. The reload notice is printed once at the
        /// first pass, again after a 30-second wait and a pass, and not for a pass that follows
        /// right away.
        /// </summary>
        [Fact]
        public void ExtensionIsReloadedWhenNothingListensAtMostEveryThirtySeconds()
        {
            using (AppSession s = new AppSession())
            {
                string folder = AppSession.NewFolder();
                SignedInAndSynchronized(s, s.NewAccount("ann@example.com"), folder);
                Assert.Equal(1, s.Count("distributed notification: loadFinderPluginNotification"));
                Thread.Sleep(30000);
                File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
                s.Do("click syncNowMenuItem");
                s.WaitForPass();
                s.Settle();
                Assert.Equal(2, s.Count("distributed notification: loadFinderPluginNotification"));
                File.WriteAllText(Path.Combine(folder, "c.txt"), "c");
                s.Do("click syncNowMenuItem");
                s.WaitForPass();
                s.Settle();
                Assert.Equal(2, s.Count("distributed notification: loadFinderPluginNotification"));
            }
        }

        [Fact]
        public void NotificationsForGreetingConflictsAndQuotaFollowTheSettingAndClicks()
        {
            // big.bin is 200 bytes and goes over the 100-byte quota, and a backslash name is one
            // EngineTests reports as IllegalName. Together they give one conflict warning and one
            // error notification, and greeting.json in the server's data gives a single "Hello"
            // notification.
            using (AppSession s = new AppSession(quota: 100))
            {
                File.WriteAllText(Path.Combine(s.Data, "greeting.json"), "{\"message\":\"Hello\"}");
                string folder = AppSession.NewFolder();
                File.WriteAllText(Path.Combine(folder, "back\\slash.txt"), "x");
                File.WriteAllBytes(Path.Combine(folder, "big.bin"), new byte[200]);
                s.NewAccount("ann@example.com");
                s.Start();
                s.SignInWithFolder("ann@example.com", folder);
                s.Expect("notification Warning: Conflict detected | ");
                s.Expect("notification Error: CloudStore | ");
                Assert.Equal(1, s.Count("notification Info: ann@example.com | Hello"));
                // Clicking the first notification opens the synchronized folder.
                s.Do("notification 0");
                s.Expect("opened: " + folder);

                // Turning notifications off through the advanced settings means the new illegal
                // name and the next pass leave both counts at one.
                s.Do("click settingsMenuItem");
                s.Do("click advancedSettingsToolbarButton");
                s.Do("click advancedSettingsNotificationsButton");
                File.WriteAllText(Path.Combine(folder, "control\u0001.txt"), "y");
                s.Do("click syncNowMenuItem");
                s.WaitForPass();
                s.Settle();
                Assert.Equal(1, s.Count("notification Warning: Conflict detected"));
                Assert.Equal(1, s.Count("notification Error: CloudStore"));
            }
        }
    }
}
