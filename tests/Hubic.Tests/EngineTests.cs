/*
 * Runs the synchronization engine inside the test process against one StoreServer, which the
 * static constructor starts once for the whole class after pointing HOME at a fresh temporary
 * folder and running the platform setup. For each test, the constructor creates a new account,
 * logs the Model singleton in and points the "default" synchronized directory at a fresh local
 * folder. Dispose logs the singleton out again. Tests arrange files with Local and Put, run Pass
 * to trigger SynchronizeNow and wait for it to end, then check both sides with Local and Remote.
 * Model.Instance is process-wide state, so these tests depend on the assembly-level setting that
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CloudStore.Server;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.ViewModel.SelectiveSync;
using Telmeria.WS;
using Xunit;

namespace Hubic.Tests
{
    /// <summary>The rules a pass rests on, through the engine in this process, signed in to a server stand-in.</summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Every test in the class shares this server; each test signs up its own account, so files
        /// from different tests stay apart.
        /// </summary>
        private static readonly StoreServer server;
        private static int accounts;
        private readonly string folder = AppSession.NewFolder();
        private readonly HubicClient remote;

        static EngineTests()
        {
            // HOME is changed before Setup runs, so Setup and all later engine code see the
            // temporary folder and never the real one.
            Environment.SetEnvironmentVariable("HOME", AppSession.NewFolder());
            // As the program does at launch.
            Telmeria.Hubic.Sync.MacOSX.MacOSPlatformManager.Setup();
            // The quota is 1 << 30 bytes (1 GiB) and the server is not unlimited, the same as
            // AppSession's defaults.
            server = new StoreServer(AppSession.FreePort(), AppSession.NewFolder(), 1L << 30, false);
            server.Start();
        }

        public EngineTests()
        {
            // xUnit builds a new instance for each test, so every test starts signed in to a fresh
            // account.
            remote = SignIn(server);
        }

        /// <summary>
        /// ServerUrl is set first so that the engine's Login talks to the given server. The
        /// HubicClient signed in here is returned so the test can read and write the server
        /// directly. UploadOverQuotaIsNotifiedOnce calls this again with a second server once it
        /// has disconnected.
        /// </summary>
        private HubicClient SignIn(StoreServer on)
        {
            GlobalOptions.Instance.ServerUrl = on.BaseUrl;
            string email = "user" + Interlocked.Increment(ref accounts) + "@example.com";
            HubicClient client = new HubicClient(on.BaseUrl);
            client.CreateAccount(email, "Ann", "Lee", "secret1", "FR", "en");
            client.Login(email, "secret1");
            Model.Instance.NewLogin = true;
            Assert.True(Model.Instance.Login(new Identifiers(email, "secret1")));
            // The default directory is pointed at this instance's folder and saved, so a pass
            // reads and writes only this test's files.
            SynchronizedDir dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
            dir.LocalPath = folder;
            dir.Save();
            return client;
        }

        public void Dispose()
        {
            // Logging the singleton out here lets the next test's SignIn start from a disconnected
            // Model.
            Model.Instance.Disconnect();
        }

        /// <summary>Runs one pass through ApiProxy and returns the events it raised.</summary>
        private static List<EventArgs> Pass()
        {
            // The events list is locked because the handlers can be raised from engine threads.
            List<EventArgs> events = new List<EventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Reaching either Finished or Unstarted ends the wait, so a pass that refuses to start
            // does not stall the test for 30 seconds.
            EventHandler<SynchronizationStatusEventArgs> onStatus = (s, e) =>
            {
                lock (events) events.Add(e);
                if (e.Status == SynchronizationStatusEventArgs.eStatus.Finished || e.Status == SynchronizationStatusEventArgs.eStatus.Unstarted)
                    done.Set();
            };
            EventHandler<ConflictEventArgs> onConflict = (s, e) => { lock (events) events.Add(e); };
            // The handlers are attached before SynchronizeNow so that no early event is lost.
            Model.Instance.SynchronizationStatusEvent += onStatus;
            Model.Instance.ConflictEvent += onConflict;
            Model.Instance.ApiProxy.SynchronizeNow();
            bool ended = done.WaitOne(30000);
            // The handlers come off the singleton before the assert, so a timed-out pass does not
            // leave them attached for later tests.
            Model.Instance.SynchronizationStatusEvent -= onStatus;
            Model.Instance.ConflictEvent -= onConflict;
            Assert.True(ended, "the pass did not end");
            return events;
        }

        /// <summary>
        /// This helper writes text when it is given, creating parent folders, and then returns the
        /// file's current contents, or null when the file is absent. Local("dir/b.txt") with no
        /// text only reads.
        /// </summary>
        private string Local(string path, string text = null)
        {
            string full = Path.Combine(folder, path);
            if (text != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, text);
            }
            return File.Exists(full) ? File.ReadAllText(full) : null;
        }

        private string Remote(string path)
        {
            // The file is downloaded only when the listing holds an exact path match; otherwise
            // the result is null, which tests use to assert a file is absent.
            return remote.ListFiles().Any(f => f.Path == path) ? System.Text.Encoding.UTF8.GetString(remote.Download(path)) : null;
        }

        private void Put(string path, string text)
        {
            remote.Upload(path, System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// In the first round each side gains a file; in the second round each side changes the
        /// file the other side created.
        /// </summary>
        [Fact]
        public void NewAndChangedFilesAreCopiedToTheOtherSide()
        {
            Local("a.txt", "local a");
            Put("dir/b.txt", "remote b");
            Pass();
            Assert.Equal("local a", Remote("a.txt"));
            Assert.Equal("remote b", Local("dir/b.txt"));

            Local("a.txt", "local a, changed");
            Put("dir/b.txt", "remote b, changed");
            Pass();
            Assert.Equal("local a, changed", Remote("a.txt"));
            Assert.Equal("remote b, changed", Local("dir/b.txt"));
        }

        /// <summary>
        /// a.txt is deleted locally and b.txt on the server, and both deletions spread. c.txt is
        /// deleted locally but changed on the server, so the server copy comes back.
        /// </summary>
        [Fact]
        public void DeletionsAreCarriedUnlessTheOtherSideChanged()
        {
            Local("a.txt", "a");
            Local("b.txt", "b");
            Local("c.txt", "c");
            Pass();
            File.Delete(Path.Combine(folder, "a.txt"));
            remote.Delete("b.txt");
            File.Delete(Path.Combine(folder, "c.txt"));
            Put("c.txt", "c, changed on the server");
            Pass();
            Assert.Null(Remote("a.txt"));
            Assert.Null(Local("b.txt"));
            Assert.Equal("c, changed on the server", Local("c.txt"));
        }

        /// <summary>
        /// Once both sides have changed x.txt, the server's version keeps the name. The local
        /// version is saved and uploaded as a "x (conflict …).txt" copy, and a single UnsolvedName
        /// conflict is raised.
        /// </summary>
        [Fact]
        public void ChangesOnBothSidesKeepBothCopiesAndNotify()
        {
            Local("x.txt", "first");
            Pass();
            Local("x.txt", "changed here");
            Put("x.txt", "changed there");
            ConflictEventArgs conflict = Pass().OfType<ConflictEventArgs>().Single();
            Assert.Equal(ConflictEventArgs.ConflictKind.UnsolvedName, conflict.Kind);
            Assert.Equal("x.txt", conflict.First.RelativePath);
            Assert.Equal("changed there", Local("x.txt"));
            string copy = Directory.GetFiles(folder, "x (conflict *).txt").Select(Path.GetFileName).Single();
            Assert.Equal("changed here", Local(copy));
            Assert.Equal("changed here", Remote(copy));
        }

        [Fact]
        public void NameRulesLeaveOutPathsWithTheirNotices()
        {
            // The path is six 200-character "d" segments joined by five slashes, plus "/f.txt":
            // 1200 + 5 + 6 = 1211 characters.
            string longPath = string.Join("/", Enumerable.Repeat(new string('d', 200), 6)) + "/f.txt";
            Local("Case.txt", "1");
            Put("case.txt", "2");
            Local("back\\slash.txt", "3");
            Local("control\u0001.txt", "4");
            Local(longPath, "6");
            Local("fine.txt", "7");
            List<ConflictEventArgs> conflicts = Pass().OfType<ConflictEventArgs>().ToList();
            // The relative paths for one kind are sorted in ordinal order, so "Case.txt" (0x43)
            // comes before "case.txt" (0x63), as the expected arrays assume.
            Func<ConflictEventArgs.ConflictKind, IEnumerable<string>> of = kind => conflicts.Where(c => c.Kind == kind).Select(c => c.First.RelativePath).OrderBy(p => p, StringComparer.Ordinal);
            Assert.Equal(new[] { "Case.txt", "case.txt" }, of(ConflictEventArgs.ConflictKind.MultipleFilenameCase));
            Assert.Equal(new[] { "back\\slash.txt", "control\u0001.txt" }, of(ConflictEventArgs.ConflictKind.IllegalName));
            Assert.Equal(new[] { longPath }, of(ConflictEventArgs.ConflictKind.NameTooLong));
            Assert.Equal(new[] { "case.txt", "fine.txt" }, remote.ListFiles().Select(f => f.Path).OrderBy(p => p));
            Assert.Null(Local("case.txt"));
        }

        private static void Tick(string folderName, bool activated)
        {
            // The view model lists the tree in the background, so the test waits for
            // HasFinishedListing before it looks at the tree. Single fails unless exactly one
            // child of the first node has the given path. HasChanged must be true after Apply, and
            // Save then stores the choice.
            SelectiveSyncViewModel model = new SelectiveSyncViewModel(Model.Instance.PathController.GetSynchronizedDirByName("default"), null);
            SyncJobTests.WaitFor(() => model.HasFinishedListing, "listing");
            model.SynchronizationTree[0].Children.Single(f => f.Path == folderName).Activated = activated;
            model.Apply();
            Assert.True(model.HasChanged);
            model.Save();
        }

        [Fact]
        public void FoldersLeftOutBySelectiveSyncAreSkippedBothWaysThenCopiedWhenTickedAgain()
        {
            // After the first pass both folders exist locally. Once "skip" is unticked, deleting
            // it locally does not delete b.txt on the server, the new local c.txt is not uploaded,
            // and the new remote d.txt is not downloaded.
            Put("keep/a.txt", "a");
            Put("skip/b.txt", "b");
            Pass();
            Tick("skip", false);
            Directory.Delete(Path.Combine(folder, "skip"), true);
            Local("skip/c.txt", "c");
            Put("skip/d.txt", "d");
            Pass();
            Assert.Equal("b", Remote("skip/b.txt"));
            Assert.Null(Remote("skip/c.txt"));
            Assert.Null(Local("skip/d.txt"));

            // After "skip" is ticked again, the next pass brings b.txt back down and uploads
            // c.txt, and "keep" is left as it was.
            Tick("skip", true);
            Pass();
            Assert.Equal("b", Local("skip/b.txt"));
            Assert.Equal("b", Remote("skip/b.txt"));
            Assert.Equal("c", Remote("skip/c.txt"));
            Assert.Equal("a", Local("keep/a.txt"));
        }

        [Fact]
        public void UploadOverQuotaIsNotifiedOnce()
        {
            // This server allows only 10 bytes. Both files go over it, since the first alone is 19
            // bytes, and yet exactly one QuotaExceeded status is expected.
            StoreServer small = new StoreServer(AppSession.FreePort(), AppSession.NewFolder(), 10, false);
            small.Start();
            try
            {
                // The constructor already signed in to the shared server, so the engine has to
                // disconnect before signing in to the small one.
                Model.Instance.Disconnect();
                SignIn(small);
                Local("big1.txt", "more than ten bytes");
                Local("big2.txt", "more than ten bytes too");
                List<EventArgs> events = Pass();
                Assert.Single(events.OfType<SynchronizationStatusEventArgs>(), e => e.Status == SynchronizationStatusEventArgs.eStatus.QuotaExceeded);
            }
            finally
            {
                // The small server is stopped even when an assertion fails.
                small.Stop();
            }
        }

        [Fact]
        public void NoPassWithoutFolderOrWhilePaused()
        {
            // With a folder that does not exist, a pass ends as Unstarted, and that is its only
            // status event.
            SynchronizedDir dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
            dir.LocalPath = Path.Combine(folder, "missing");
            dir.Save();
            Assert.Equal(SynchronizationStatusEventArgs.eStatus.Unstarted, Pass().OfType<SynchronizationStatusEventArgs>().Single().Status);

            dir.LocalPath = folder;
            dir.Save();
            Local("a.txt", "a");
            // Pass is not used while the engine is paused. SynchronizeNow is called directly, and
            // after a fixed 1.5 s the test only checks that a.txt has not reached the server.
            // Unpausing returns the state to Idle, and a normal pass then uploads the file.
            Model.Instance.StateManager.IsPaused = true;
            Assert.Equal(StateManager.State.Paused, Model.Instance.StateManager.CurrentState);
            Model.Instance.ApiProxy.SynchronizeNow();
            Thread.Sleep(1500);
            Assert.Null(Remote("a.txt"));
            Model.Instance.StateManager.IsPaused = false;
            Assert.Equal(StateManager.State.Idle, Model.Instance.StateManager.CurrentState);
            Pass();
            Assert.Equal("a", Remote("a.txt"));
        }
    }
}
