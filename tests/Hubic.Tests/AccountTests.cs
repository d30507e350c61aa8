/*
 * Each test opens an AppSession in a using block, so it is disposed even when an assertion fails.
 * It prepares data before Start where needed: an account, an agreement file, or an options.json
 * that points the program at a local HttpListener. The test then pairs Do calls, which send a step
 * string, with Expect calls that name a line of output. It finishes with xunit checks on files
 * under ConfDir or Data. One test also calls the running program over Thrift, through the TSocket
 * from AppSession.OpenIpc and the stub TBinaryProtocol.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;
using Xunit;

namespace Hubic.Tests
{
    /// <summary>The program's start and its account jobs, driven as a person would.</summary>
    public class AccountTests
    {
        /// <summary>
        /// No NewAccount call comes before Start here, unlike the sign-in tests; the permission
        /// file is read only after the load notification has been expected.
        /// </summary>
        [Fact]
        public void StartWithoutAccountShowsWizardServesIpcAndLoadsFinderExtension()
        {
            using (AppSession s = new AppSession())
            {
                s.Start();
                s.Expect("status menu: Disconnected");
                s.Expect("window shown: CloudStore");
                s.Expect("opened: " + AppSession.Root + "/src/bin/CloudStore.app/Contents/hubiC-Finder.app");
                s.Expect("distributed notification: loadFinderPluginNotification");
                Assert.Contains("FinderPluginAuthorizationId", File.ReadAllText(Path.Combine(s.ConfDir, "finderExtensions.perm")));

                TSocket socket = AppSession.OpenIpc();
                HubiCParent.Client client = new HubiCParent.Client(new TBinaryProtocol(socket));
                // Assert.Equal with "" needs an empty string, so a null answer from
                // getSynchronizedFolder fails just as a folder path would.
                Assert.Equal("", client.getSynchronizedFolder());
                Assert.EndsWith("/Contents/Resources/folder.icns", client.getCustomImageForSynchronizedFolder());
                socket.Close();

                // The socket is closed before quitting, and quitting from the Disconnected menu
                // must send the unload notification before the exit is awaited.
                s.Do("click quitDisconnectedMenuItem");
                s.Expect("distributed notification: unloadFinderPluginNotification");
                s.WaitForExit();
            }
        }

        [Fact]
        public void SignInRefusesWrongPasswordThenReachesFolderStep()
        {
            using (AppSession s = new AppSession())
            {
                s.NewAccount("ann@example.com");
                s.Start();
                s.Expect("window shown: CloudStore");
                s.Do("click introNextStepButton");
                // The e-mail is typed once and reused by the second attempt; only the password is
                // typed again after the failure sheet is dismissed.
                s.Do("type authenticationEmailField ann@example.com");
                s.Do("type authenticationPasswordField wrong-one");
                s.Do("click authenticationConnectButton");
                s.Expect("sheet: Sign-in failed: Wrong e-mail or password");
                s.Do("alert 0");
                s.Settle();
                s.Do("type authenticationPasswordField secret1");
                s.Do("click authenticationConnectButton");
                s.Expect("status menu: Connected");
                s.Expect("view shown: syncFolderView");
                // The match is on the exact text "IsConnected":true, so it only holds if
                // account.json is written with no space after the colon.
                Assert.Contains("\"IsConnected\":true", File.ReadAllText(Path.Combine(s.ConfDir, "account.json")));
            }
        }

        [Fact]
        public void ForgotPasswordSendsMailAndRefusesBadAddresses()
        {
            using (AppSession s = new AppSession())
            {
                s.NewAccount("ann@example.com");
                s.Start();
                s.Expect("window shown: CloudStore");
                s.Do("click introNextStepButton");
                s.Do("click authenticateForgotPasswordButton");
                s.Expect("view shown: forgotPasswordView");
                // Three addresses are tried in turn: a malformed one must leave the send button
                // disabled, a well-formed unknown one must bring the error sheet, and the
                // account's own address must send the mail.
                s.Do("type forgotPasswordField not-an-address");
                s.Do("click forgotPasswordSendButton");
                s.Expect("not enabled: forgotPasswordSendButton");
                s.Do("type forgotPasswordField nobody@example.com");
                s.Do("click forgotPasswordSendButton");
                s.Expect("sheet: The password recovery e-mail could not be sent");
                s.Do("alert 0");
                s.Settle();
                s.Do("type forgotPasswordField ann@example.com");
                s.Do("click forgotPasswordSendButton");
                s.Expect("sheet: An e-mail has been sent to reset your password");
                // Assert.Single needs exactly one recovery file for this address, so zero files or
                // two both fail; Directory.GetFiles throws if the mails folder was never created.
                Assert.Single(Directory.GetFiles(Path.Combine(s.Data, "mails"), "*-recovery-ann@example.com.txt"));
            }
        }

        [Fact]
        public void CreateAccountShowsCountryTermsRefusesExistingEmailThenSignsIn()
        {
            using (AppSession s = new AppSession())
            {
                s.NewAccount("ann@example.com");
                // FR.txt is written before Start, and the test expects it to be shown once France
                // is the chosen country.
                Directory.CreateDirectory(Path.Combine(s.Data, "agreements"));
                File.WriteAllText(Path.Combine(s.Data, "agreements/FR.txt"), "French terms");
                s.Start();
                s.Expect("window shown: CloudStore");
                s.Do("click introNoAccountButton");
                s.Do("click introNextStepButton");
                s.Expect("view shown: createAccountView");
                s.Do("type createAccountFirstNameField Bob");
                s.Do("type createAccountLastNameField Ray");
                s.Do("type createAccountEmailField ann@example.com");
                s.Do("type createAccountPasswordField secret2");
                // Before any country is chosen the terms window must show the default CloudStore
                // text; the French text is checked only after the selection.
                s.Do("click createAccountHubicTermsButton");
                s.Expect("text: CloudStore terms of use");
                s.Do("click createAccountHubicTermsCloseButton");
                s.Do("select createAccountCountryButton France");
                s.Do("click createAccountHubicTermsButton");
                s.Expect("text: French terms");
                s.Do("click createAccountHubicTermsAcceptButton");
                s.Do("click createAccountNextButton");
                s.Expect("sheet: The account could not be created: An account already exists");
                s.Do("alert 0");
                s.Settle();
                s.Do("type createAccountEmailField bob@example.com");
                s.Do("click createAccountNextButton");
                s.Expect("status menu: Connected");
                s.Expect("view shown: createdAccountView");
                Assert.Single(Directory.GetFiles(Path.Combine(s.Data, "mails"), "*-activation-bob@example.com.txt"));
            }
        }

        [Fact]
        public void WizardOutlivesAServerAddressThatAnswersAWebPage()
        {
            using (AppSession s = new AppSession())
            using (HttpListener portal = new HttpListener())
            using (ManualResetEvent manifestAnswered = new ManualResetEvent(false))
            {
                // HttpListener needs its prefix to end with a slash, so the URL ends in "/" and
                // later serves as the server address.
                string url = "http://127.0.0.1:" + AppSession.FreePort() + "/";
                portal.Prefixes.Add(url);
                portal.Start();
                // The listener thread answers every request, whatever its path, with the same HTML
                // page and the default status. GetContext blocks until a request comes in. When
                // the usings end, the event is disposed before the listener, so Set or GetContext
                // throws, the empty catch ends the loop, and IsBackground keeps the thread from
                // holding the process open.
                new Thread(() => {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = portal.GetContext();
                            byte[] page = Encoding.UTF8.GetBytes("<html>Sign in to the network</html>");
                            context.Response.OutputStream.Write(page, 0, page.Length);
                            context.Response.Close();
                            // The response is closed before the event is set, so a set event means
                            // the manifest request has already had its HTML answer.
                            if (context.Request.Url.AbsolutePath.EndsWith("/slideshow/manifest"))
                            {
                                manifestAnswered.Set();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
                // The URL holds only digits, dots, a colon and slashes, so it can be joined into
                // the JSON text without escaping; the file must exist before Start to be read by
                // this run.
                File.WriteAllText(Path.Combine(s.ConfDir, "options.json"), "{\"serverUrl\":\"" + url + "\"}");
                s.Start();
                s.Expect("window shown: CloudStore");
                s.Do("click introNoAccountButton");
                s.Do("click introNextStepButton");
                s.Expect("view shown: createAccountView");
                s.Do("click createAccountHubicTermsButton");
                s.Expect("text: The server could not be reached");
                // WaitOne returns false after 20000 ms, that is 20 seconds, and the assertion then
                // fails with the given message.
                Assert.True(manifestAnswered.WaitOne(20000), "the slideshow asked for no manifest");
                s.Settle();
                // Show returns the control's text, and the accept button must end with
                // "(disabled)", since no terms could be loaded from a server that answers with a
                // web page.
                Assert.EndsWith("(disabled)", s.Show("createAccountHubicTermsAcceptButton"));
            }
        }

        [Fact]
        public void ClosingWizardBeforeTheEndAsksThenSignsOut()
        {
            using (AppSession s = new AppSession())
            {
                s.NewAccount("ann@example.com");
                s.Start();
                // Only SignIn runs, with no folder step, so the wizard is still unfinished when
                // the window is closed.
                s.SignIn("ann@example.com");
                s.Do("close CloudStore");
                s.Expect("sheet: The configuration is not finished");
                // Answering alert 1 must leave the window open, which the second close and its
                // sheet show; alert 0 then signs out and closes the window.
                s.Do("alert 1");
                s.Do("close CloudStore");
                s.Expect("sheet: The configuration is not finished");
                s.Do("alert 0");
                s.Expect("status menu: Disconnected");
                s.Expect("window closed: CloudStore");
                // The lambda reads account.json again on each call, so WaitFor can poll it until
                // the sign-out is written; "sign-out saved" names the condition.
                SyncJobTests.WaitFor(() => File.ReadAllText(Path.Combine(s.ConfDir, "account.json")).Contains("\"IsConnected\":false"), "sign-out saved");
            }
        }

        [Fact]
        public void AboutWindowShowsNameVersionAndCopyright()
        {
            using (AppSession s = new AppSession())
            {
                s.Start();
                s.Expect("window shown: CloudStore");
                s.Do("click aboutDisconnectedMenuItem");
                s.Expect("window shown: About CloudStore");
                // The version label must match exactly, while the other labels only need to
                // contain their text.
                Assert.Equal("CloudStore v1.0.1", s.Show("aboutVersionLabel"));
                Assert.Contains("CloudStore", s.Show("aboutCopyrightLabel"));
                Assert.Contains("Terms and conditions", s.Show("aboutLegalMentionsLabel"));
                // (?s) lets "." match line breaks, so the four names may sit on different lines
                // but must appear in this order.
                Assert.Matches("(?s)Copyright.*Growl.*BSD.*Apache Thrift.*Apache License", s.Show("aboutLicencesTextView"));
            }
        }

        [Fact]
        public void RestartSignsInByItselfShowsQuotaThenDisconnectAndQuit()
        {
            using (AppSession s = new AppSession())
            {
                // Upload gets 2048 zero bytes; at 1024 bytes to the KB this is the "2 KB" expected
                // in the menu after the restart.
                s.NewAccount("ann@example.com").Upload("a.txt", new byte[2048]);
                s.Start();
                s.SignInWithFolder("ann@example.com", AppSession.NewFolder());
                s.Do("click quitConnectedMenuItem");
                // Quitting while connected asks first, and alert 0 confirms, so the first run ends
                // with the account still signed in.
                s.Expect("sheet: Do you really want to quit");
                s.Do("alert 0");
                s.WaitForExit();

                // The second Start reuses the same session and files, with no sign-in steps; the
                // program must reach Connected by itself.
                s.Start();
                s.Expect("status menu: Connected");
                s.Do("menu");
                // Expect returns the matched line, here the menu listing, and the quota text is
                // looked for inside it.
                string menu = s.Expect("menu Connected:");
                Assert.Contains("2 KB used of 1 GB", menu);
                // A zero count checks that the restart brought up no CloudStore window.
                Assert.Equal(0, s.Count("window shown: CloudStore"));
                s.Do("click disconnectionMenuItem");
                s.Expect("status menu: Disconnected");
                Assert.Contains("\"IsConnected\":false", File.ReadAllText(Path.Combine(s.ConfDir, "account.json")));
                s.Do("click quitDisconnectedMenuItem");
                s.WaitForExit();
            }
        }
    }
}
