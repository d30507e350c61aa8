/*
 * Drives the whole program through AppSession's console as a person would, covering the wizard's
 * folder step with selective sync, the slideshow, the status menu, the settings window and the
 * status window. Checks look at printed lines, field values read with Show, the configuration
 * files, and files on disk and on the server. WaitFor is the polling helper these tests use, and
 * EngineTests uses it too.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telmeria.WS;
using Xunit;

namespace Hubic.Tests
{
    /// <summary>The folder step, the menu, the settings and status windows around synchronization, driven as a person would.</summary>
    public class SyncJobTests
    {
        /// <summary>
        /// The condition is checked every 100 ms. Because it is tested before the deadline, an
        /// already-true condition returns at once, and one that becomes true just before the
        /// deadline still passes.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "never happened: " + what);
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void FolderStepWithSelectiveSyncThenSlideshowAndFirstPass()
        {
            using (AppSession s = new AppSession())
            {
                HubicClient client = s.NewAccount("ann@example.com");
                client.Upload("docs/r.txt", new byte[] { 1, 2, 3 });
                client.Upload("photos/p.txt", new byte[] { 4 });
                // Two copies of the same image go into the server's slideshow folder, so the
                // slideshow has exactly two slides.
                Directory.CreateDirectory(Path.Combine(s.Data, "slideshow"));
                foreach (string name in new[] { "a.png", "b.png" })
                {
                    File.Copy(Path.Combine(AppSession.Root, "src/Resources/hubic.png"), Path.Combine(s.Data, "slideshow", name));
                }
                string folder = AppSession.NewFolder();
                File.WriteAllText(Path.Combine(folder, "l.txt"), "local");
                s.Start();
                s.SignIn("ann@example.com");
                s.Do("click syncFolderAdvancedConfigurationButton");
                s.Do("click syncFolderButton");
                s.Expect("open panel");
                s.Do("pick " + folder);
                s.Do("click syncFolderListButton");
                // In the folder list, row 1 is "photos". Toggling it turns it Off, and closing the
                // list posts synchronizedFolderListChangedNotification.
                s.Expect("row 1: photos (On)");
                s.Do("row tableBrowser 1");
                s.Expect("row 1: photos (Off)");
                s.Do("click closeButton");
                s.Expect("distributed notification: synchronizedFolderListChangedNotification");
                s.Do("click syncFolderNextButton");
                s.Expect("view shown: SlideshowView");

                // The first pass works in both directions: docs/r.txt comes down and l.txt goes
                // up. The unticked "photos" is not created locally, and synchronizedDirs.json
                // records both the folder and "photos".
                WaitFor(() => File.Exists(Path.Combine(folder, "docs/r.txt")) && client.ListFiles().Any(f => f.Path == "l.txt"), "first pass");
                Assert.False(Directory.Exists(Path.Combine(folder, "photos")));
                string rows = File.ReadAllText(Path.Combine(s.ConfDir, "synchronizedDirs.json"));
                Assert.Contains(folder, rows);
                Assert.Contains("photos", rows);

                // Previous is disabled on the first slide. After the first Next the show is on its
                // last slide, so the second Next click is refused. Closing the slideshow opens the
                // folder.
                s.Do("click slideshowPreviousButton");
                s.Expect("not enabled: slideshowPreviousButton");
                s.Do("click slideshowNextButton");
                s.Do("click slideshowNextButton");
                s.Expect("not enabled: slideshowNextButton");
                s.Do("click slideshowCloseButton");
                s.Expect("opened: " + folder);
            }
        }

        [Fact]
        public void MenuSyncNowPauseResumeAndOpenFolder()
        {
            using (AppSession s = new AppSession())
            {
                HubicClient client = s.NewAccount("ann@example.com");
                string folder = AppSession.NewFolder();
                s.Start();
                s.SignInWithFolder("ann@example.com", folder);
                s.WaitForPass();
                client.Upload("new.txt", new byte[] { 7 });
                s.Do("click syncNowMenuItem");
                WaitFor(() => File.Exists(Path.Combine(folder, "new.txt")), "sync now");

                // While paused, the status icon shows paused, the menu offers Resume with
                // "Synchronize now" disabled, and clicking it is refused. later.txt arrives only
                // after the test resumes and syncs.
                s.Do("click toggleSyncMenuItem");
                s.Expect("status icon: status_icon_paused.status.png");
                s.Do("menu");
                Assert.Contains("Resume synchronization | Synchronize now (disabled)", s.Expect("menu Connected:"));
                client.Upload("later.txt", new byte[] { 8 });
                s.Do("click syncNowMenuItem");
                s.Expect("not enabled: syncNowMenuItem");
                s.Do("click toggleSyncMenuItem");
                s.Expect("status icon: status_icon.status.png");
                s.Do("click syncNowMenuItem");
                WaitFor(() => File.Exists(Path.Combine(folder, "later.txt")), "sync after resume");

                // Both the dock command and the "open folder" menu item open the synchronized
                // folder.
                s.Do("dock");
                s.Expect("opened: " + folder);
                s.Do("click openFolderMenuItem");
                s.Expect("opened: " + folder);
            }
        }

        [Fact]
        public void SettingsShowAccountChangeFolderIntervalBoxesAndReset()
        {
            using (AppSession s = new AppSession())
            {
                HubicClient client = s.NewAccount("ann@example.com");
                // The server holds 3000 + 1 = 3001 bytes, which is about 2.93 KiB and is shown as
                // "2.9 KB". The 1 << 30 quota is shown as "1 GB".
                client.Upload("a.txt", new byte[3000]);
                client.Upload("docs/b.txt", new byte[1]);
                string folder = AppSession.NewFolder();
                s.Start();
                s.SignInWithFolder("ann@example.com", folder);
                s.WaitForPass();
                s.Do("click settingsMenuItem");
                s.Expect("window shown: Settings");
                Assert.Equal("ann@example.com", s.Show("accountSettingsAccountValue"));
                Assert.Equal("2.9 KB used of 1 GB", s.Show("accountSettingsStatusValue"));

                s.Do("click accountSettingsSyncedFolderButton");
                // The picked path lies under a.txt, which is a file, so saving fails with a sheet.
                // Dismissing the sheet leaves the old folder in the field.
                s.Do("pick " + Path.Combine(folder, "a.txt", "sub"));
                s.Expect("sheet: The settings could not be saved");
                s.Do("alert 0");
                Assert.Equal(folder, s.Show("accountSettingsSyncedFolderField"));

                // An empty new folder is accepted, and the next pass fills it from the server.
                string other = AppSession.NewFolder();
                s.Do("click accountSettingsSyncedFolderButton");
                s.Do("pick " + other);
                Assert.Equal(other, s.Show("accountSettingsSyncedFolderField"));
                s.Do("click syncNowMenuItem");
                WaitFor(() => File.Exists(Path.Combine(other, "a.txt")), "pass into the new folder");

                // A typed value is mirrored to the label and the slider: 12 stays 12, -5 is shown
                // as 0, and 100000 is kept as is. Moving the slider to 30 updates the label.
                s.Do("type accountSettingsTimeIntervalField 12");
                Assert.Equal("12 minutes", s.Show("accountSettingsTimeIntervalDynamicLabel"));
                Assert.Equal("12", s.Show("accountSettingsTimeIntervalSlider"));
                s.Do("type accountSettingsTimeIntervalField -5");
                Assert.Equal("0 minutes", s.Show("accountSettingsTimeIntervalDynamicLabel"));
                s.Do("type accountSettingsTimeIntervalField 100000");
                Assert.Equal("100000 minutes", s.Show("accountSettingsTimeIntervalDynamicLabel"));
                s.Do("type accountSettingsTimeIntervalSlider 30");
                Assert.Equal("30 minutes", s.Show("accountSettingsTimeIntervalDynamicLabel"));
                s.Do("click advancedSettingsToolbarButton");
                s.Do("click advancedSettingsNotificationsButton");
                s.Do("click advancedSettingsSendReportsButton");
                // The test waits before reading options.json. The notifications button has turned
                // displayBalloons off, and the reports button has turned allowBugReporting on.
                s.Settle();
                string options = File.ReadAllText(Path.Combine(s.ConfDir, "options.json"));
                Assert.Contains("\"timeBetweenSynchronization\": 30", options);
                Assert.Contains("\"allowBugReporting\": true", options);
                Assert.Contains("\"displayBalloons\": false", options);

                // After the reset is confirmed, the interval is back to 5 and displayBalloons is
                // true again. In the folders list, row 0 is "docs", ticked On.
                s.Do("click resetButton");
                s.Expect("sheet: Do you want to restore the default settings?");
                s.Do("alert 0");
                s.Do("click accountSettingsToolbarButton");
                Assert.Equal("5", s.Show("accountSettingsTimeIntervalField"));
                Assert.Contains("\"displayBalloons\": true", File.ReadAllText(Path.Combine(s.ConfDir, "options.json")));

                s.Do("click accountSettingsFoldersToSyncButton");
                s.Expect("row 0: docs (On)");
            }
        }

        [Fact]
        public void StatusWindowShowsTransfersDuringPassAndInactiveWhenIdle()
        {
            using (AppSession s = new AppSession())
            {
                s.NewAccount("ann@example.com");
                string folder = AppSession.NewFolder();
                s.Start();
                s.SignInWithFolder("ann@example.com", folder);
                s.WaitForPass();
                s.Do("click syncStatusMenuItem");
                s.Expect("window shown: Synchronization status");
                Assert.EndsWith("(not shown)", s.Show("uploadDetailsLabel"));

                // 40 files of 2 << 20 bytes (2 MiB) each make 80 MB, the total the label is
                // expected to show while uploading.
                for (int i = 0; i < 40; i++)
                {
                    File.WriteAllBytes(Path.Combine(folder, "f" + i + ".bin"), new byte[2 << 20]);
                }
                s.Do("click syncNowMenuItem");
                string shown = null;
                // The assignment inside the lambda keeps the last label read, so the Matches check
                // runs on the same text that ended the wait.
                WaitFor(() => !(shown = s.Show("uploadDetailsLabel")).EndsWith("(not shown)"), "upload progress shown");
                Assert.Matches(@"of 80 MB \(\d+ of 40 files\)", shown);
                WaitFor(() => s.Show("uploadDetailsLabel").EndsWith("(not shown)"), "idle again", 60);
            }
        }
    }
}
