/*
 * Acts as the Cocoa application delegate for the sync client. On launch it sets up logging,
 * localizes the dock and status menus loaded from the nib, and subscribes to the sync model's
 * events. It then either logs in again on a background thread with saved identifiers or shows the
 * main window. Model events drive the status and dock icons, the switch between the connected and
 * disconnected menus, user notifications and Finder icon refreshes, and each UI change they cause
 * goes through InvokeOnMainThread. The Finder helper is launched and told about logouts and folder
 * changes through distributed notifications, is asked over a local Thrift socket to redraw icons,
 * and is told to stop in WillTerminate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using MonoMac.Foundation;
using MonoMac.AppKit;

using Telmeria.Utility;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.MacOSX;
using Telmeria.Hubic.Sync.Miscellaneous;

using Telmeria.Hubic.Sync.Library.Interface.Constant;

namespace Telmeria.Hubic.MacOS
{
	[Register ("AppDelegate")]
	public partial class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Window controllers are created lazily on first use and then kept, so later opens reuse
		/// the same instance; closeWindows closes or resets them without dropping the references.
		/// </summary>
		private MainWindowController mainWindowController;
		private SettingsWindowController settingsWindowController;
		private StatusWindowController statusWindowController;
		private AboutWindowController aboutWindowController;
		
		/// <summary>
		/// Icon animators and the notification manager are built in FinishedLaunching; the helper
		/// methods that use them assume it has already run.
		/// </summary>
		private AnimatedStatusIcon animatedStatusIcon;
		private AnimatedDockIcon animatedDockIcon;
		private NotificationManager notificationManager;
		
		/// <summary>
		/// Started at the end of FinishedLaunching and stopped in WillTerminate.
		/// </summary>
		private IPCHubiCServer IPCServer;
		/// <summary>
		/// Time of the last Finder helper load that did not throw; loadFinderPlugin skips attempts
		/// made less than 30 seconds after it. Null until the first load.
		/// </summary>
		private NSDate finderPluginLaunchDate;
		/// <summary>
		/// Random 32-letter id made once per launch. loadFinderPlugin compares it with the id
		/// stored in the permission file, so an authorization saved by an earlier run is cleared.
		/// </summary>
		private string finderPluginLaunchId;
		
		/// <summary>
		/// Shared cryptographic generator behind RandomString.
		/// </summary>
		private static RandomNumberGenerator random = RandomNumberGenerator.Create();
		
		public AppDelegate()
		{
		}

		public override void FinishedLaunching(NSObject notification)
		{
			// Logger (+ global exception handler)
			LogLevel level = LogLevel.Info;
			// Any argument equal to "debug" raises the file log level to All; the loop condition
			// stops scanning at the first match.
			for (int a = 0; a < NSProcessInfo.ProcessInfo.Arguments.Length && level == LogLevel.Info; a++)
			{
				if (NSProcessInfo.ProcessInfo.Arguments[a] == "debug")
				{
					level = LogLevel.All;
				}
			}
			// Application log file in the configuration directory, written at the level chosen
			// above.
			Log.Main.AddLogger(level, new FileLogger(System.IO.Path.Combine(Telmeria.Hubic.Sync.Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "application.log")));
			// The second logger receives every level and is given an app name, the bundle's
			// CFBundleShortVersionString and the organization UUID.
			Log.Main.AddLogger(LogLevel.All, new Telmeria.Hubic.Sync.Miscellaneous.BugReportLogger ("hubic-osx", ((NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"CFBundleShortVersionString")).ToString(), GlobalOptions.Instance.OrganizationUuid, LogLevel.Fatal, 15));

            // Unhandled Exception Handler
            System.AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                // Anything unhandled on any thread is written to the log as fatal.
                Log.Main.Fatal(e.ExceptionObject.ToString());
            };
            MacOSPlatformManager.Setup();
			
			// Loading nib file
			NSBundle.LoadNib("DockMenu", this);
			// Localization
			connectionMenuItem.SetValueForKey((NSString)Translations.ACTION_CONNECT, new NSString("Title"));
			disconnectionMenuItem.SetValueForKey((NSString)Translations.ACTION_DISCONNECT, new NSString("Title"));
			openFolderMenuItem.SetValueForKey((NSString)Translations.ACTION_OPEN_FOLDER, new NSString("Title"));
			goToWebsiteMenuItem.SetValueForKey((NSString)Translations.WEBAPP_LINK, new NSString("Title"));
			toggleSyncMenuItem.SetValueForKey((NSString)Translations.ACTION_STOP_SYNC, new NSString("Title"));
			syncNowMenuItem.SetValueForKey((NSString)Translations.SYNCHRONIZE_NOW, new NSString("Title"));
			settingsMenuItem.SetValueForKey((NSString)Translations.SETTINGS, new NSString("Title"));
			syncStatusMenuItem.SetValueForKey((NSString)Translations.SYNCHRONIZATION_STATUS, new NSString("Title"));
			// The quota item starts as unknown; Model_QuotaEvent rewrites it once quota data
			// arrives.
			usedSpaceDockMenuItem.SetValueForKey((NSString)Translations.QUOTA_UNKNOWN, new NSString("Title"));
			upgradeMenuItem.SetValueForKey((NSString)Translations.GET_MORE_SPACE, new NSString("Title"));
			aboutDisconnectedMenuItem.SetValueForKey((NSString)Translations.ABOUT, new NSString("Title"));
			aboutConnectedMenuItem.SetValueForKey((NSString)Translations.ABOUT, new NSString("Title"));
			quitConnectedMenuItem.SetValueForKey((NSString)Translations.BTN_QUIT, new NSString("Title"));
			quitDisconnectedMenuItem.SetValueForKey((NSString)Translations.BTN_QUIT, new NSString("Title"));
			
			notificationManager = new NotificationManager();
			
			// Menus and Dock Icon
			animatedStatusIcon = new AnimatedStatusIcon();
			// The status item starts with the disconnected menu; updateStatusIconMenu swaps in the
			// connected one when isLogged changes.
			animatedStatusIcon.statusItem.Menu = disconnectedMenu;
			animatedDockIcon = new AnimatedDockIcon();
			
			// Listening events
			Telmeria.Hubic.Sync.Model.Instance.WarnEvent += Model_WarnEvent;
			Telmeria.Hubic.Sync.Model.Instance.ConflictEvent += Model_ConflictEvent;
			Telmeria.Hubic.Sync.Model.Instance.SynchronizationStatusEvent += Model_SynchronizationStatusEvent;
			
			Telmeria.Hubic.Sync.Model.Instance.InitializationDoneEvent += Model_InitializationDoneEvent;
			Telmeria.Hubic.Sync.Model.Instance.GreetingEvent += Instance_GreetingEvent;
			// Handlers are attached before the initial icon is chosen and before the login below
			// starts, so state changes raised during that login reach them.
			Telmeria.Hubic.Sync.Model.Instance.StateManager.StateChangedEvent += StateManager_StateChangedEvent;

			Telmeria.Hubic.Sync.Model.Instance.QuotaEvent += Model_QuotaEvent;
			Telmeria.Hubic.Sync.Model.Instance.PathController.SynchronizedDirChanged += Model_SynchronizedDirChanged;
			
			// Initial status icon
			if (Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState == StateManager.State.NotConnected)
			{
				// The icon matches the state at launch; later changes arrive through
				// StateManager_StateChangedEvent.
				stopAnimatingIcon("status_icon_not_connected");
			}
			else
			{
				stopAnimatingIcon("status_icon");
			}
			
			// Auto-login needs both the saved connected flag and non-empty identifiers; otherwise
			// the user gets a main window reset to its login view.
			if (Telmeria.Hubic.Sync.Model.Instance.Option.IsConnected && !Telmeria.Hubic.Sync.Model.Instance.Option.Identifiers.IsEmpty())
			{
				Thread thread = new Thread (new ThreadStart (delegate
				{
					// A pool is needed because Cocoa objects may be created on this non-main
					// thread.
					using (new NSAutoreleasePool())
					{
						Telmeria.Hubic.Sync.Model.Instance.NewLogin = false;
						try
						{
							Telmeria.Hubic.Sync.Model.Instance.Login(Telmeria.Hubic.Sync.Model.Instance.Option.Identifiers);
						}
						catch (NullReferenceException)
						{
							// A NullReferenceException from Login ends in a full disconnection,
							// run on the main thread because it touches windows; any other
							// exception is swallowed.
							InvokeOnMainThread(delegate {
								disconnection(null);
							});
						}
						catch (System.Exception)
						{
							// Do nothing ! Synchronization will failed
						}
					}
				}));
				thread.Start();
			}
			else
			{
				// Show main window
				this.showMainWindow(true);
			}
			// Start the IPC server
			IPCServer = new IPCHubiCServer();
			IPCServer.Start();
			
			// Finder Plugin
			finderPluginLaunchId = RandomString(32);
			// The launch id must exist before loadFinderPlugin runs, since it is compared with and
			// written to the permission file there.
			this.loadFinderPlugin(true);
		}

        /// <summary>
        /// The dock menu is the same menu the status item shows, chosen by isLogged.
        /// </summary>
        public override NSMenu ApplicationDockMenu(NSApplication sender)
		{
			return activeMenu();
		}

		/// <summary>
		/// Reopening (for example clicking the dock icon) opens the synced folder when logged in,
		/// otherwise shows the main window without resetting it; returning true tells AppKit the
		/// reopen was handled.
		/// </summary>
		public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
			if (isLogged())
			{
				this.OpenSynchronizedFolder();
			}
			else
			{
				// Show main window only if this is not a connection during sync
				if (Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState != StateManager.State.ConnectionInProgress)
				{
					this.showMainWindow(false);
				}
			}
			return true;
		}

		public override void WillTerminate (NSNotification notification)
		{
			// Icons are reset to a still image before their animators are disposed; the Finder
			// helper is told to unload before the IPC server stops.
			stopAnimatingIcon();
			animatedStatusIcon.Dispose();
			animatedDockIcon.Dispose();
			GlobalOptions.Instance.Dispose();
			
			unloadFinderPlugin();
			
			// Stop the IPC Server
			IPCServer.Stop();
		}
		
		public void OpenSynchronizedFolder()
		{
			try
			{
				// Any failure, including a missing "default" directory, is swallowed; an empty
				// local path opens nothing.
				SynchronizedDir defaultDir = Telmeria.Hubic.Sync.Model.Instance.PathController.GetSynchronizedDirByName("default");
				string openPath = defaultDir.LocalPath;
				if (openPath.Length > 0)
				{
					NSWorkspace.SharedWorkspace.OpenFile(openPath);
				}
			}
			catch (System.Exception)
			{
				// Do nothing avoid crash when opening folder before the application is initialized
			}
		}
		
		public void ResendActivationMail()
		{
			try
			{
				Telmeria.Hubic.Sync.Model.Instance.CurrentAccount.ResendActivationEmail();
				// The confirmation is shown only when the resend call returned without throwing;
				// failures are only logged.
				showInfoMessage(Translations.ACTIVATION_MAIL_RESENT);
			}
			catch (System.Exception ex)
			{
				Log.Main.Error("Got unexpected exception: {0}", ex);
			}
		}
		
		/// <summary>
		/// Logged in means the model says so and the state is neither NotConnected nor
		/// ConnectionInProgress, so during a connection attempt the app still counts as logged out.
		/// </summary>
		private bool isLogged()
		{
			return Telmeria.Hubic.Sync.Model.Instance.IsLogged
				&& Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState != StateManager.State.NotConnected
				&& Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState != StateManager.State.ConnectionInProgress;
		}
		
		private NSMenu activeMenu()
		{
			if (isLogged())
			{
				return connectedMenu;
			}
			else
			{
				return disconnectedMenu;
			}
		}

		private void SetApplicationActive()
		{
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
		}
		
		/// <summary>
		/// With resetWindow true, resetViews returns the window to its login view; with false the
		/// window is shown as it was left. The app is then brought to the front.
		/// </summary>
		private void showMainWindow(bool resetWindow)
		{
			if (mainWindowController == null)
			{
				mainWindowController = new MainWindowController();
			}
			
			if (resetWindow)
			{
				mainWindowController.resetViews();
			}
			mainWindowController.Window.MakeKeyAndOrderFront(this);
			this.SetApplicationActive();
		}
		
		/// <summary>
		/// Thin wrappers over NotificationManager; title and context are optional and passed
		/// through unchanged.
		/// </summary>
		private void showInfoMessage(string message, string title = null, string context = null)
		{
			notificationManager.showInfoMessage(message, title, context);
		}
		
		private void showErrorMessage(string message, string title = null, string context = null)
		{
			notificationManager.showErrorMessage(message, title, context);
		}
		
		private void showWarningMessage(string message, string title = null, string context = null)
		{
			notificationManager.showWarningMessage(message, title, context);
		}
		
		/// <summary>
		/// Settings, status and about windows are closed but their controllers kept for reuse; the
		/// main window is only reset, never closed.
		/// </summary>
		private void closeWindows()
		{
			if (settingsWindowController != null)
			{
				settingsWindowController.Close();
			}
			if (statusWindowController != null)
			{
				statusWindowController.Close();
			}
			if (mainWindowController != null)
			{
				// Only reset views (automatically set to login view)
				mainWindowController.resetViews();
			}
			if (aboutWindowController != null)
			{
				aboutWindowController.Close();
			}
		}
		
		/// <summary>
		/// Reflects IsPaused in the toggle item's title and disables sync-now while paused;
		/// marshalled to the main thread because model event handlers call it.
		/// </summary>
		private void updateSyncMenuItems()
		{
			InvokeOnMainThread(delegate
			{
				// Update contextual menu
				if (Telmeria.Hubic.Sync.Model.Instance.StateManager.IsPaused)
				{
					toggleSyncMenuItem.Title = Translations.ACTION_RESUME_SYNC;
					syncNowMenuItem.Enabled = false;
				}
				else
				{
					toggleSyncMenuItem.Title = Translations.ACTION_STOP_SYNC;
					syncNowMenuItem.Enabled = true;
				}
			});
		}
		
		/// <summary>
		/// Reassigns the status item's menu only when isLogged now selects a different one than the
		/// one displayed.
		/// </summary>
		private void updateStatusIconMenu()
		{
			InvokeOnMainThread(delegate
			{
				NSMenu displayedMenu = animatedStatusIcon.statusItem.Menu;
				NSMenu currentMenu = activeMenu();
				if (displayedMenu != currentMenu)
				{
					animatedStatusIcon.statusItem.Menu = currentMenu;
				}
			});
		}
		
		/// <summary>
		/// Animation never starts while NotConnected; the state is read when the delegate runs on
		/// the main thread, not when it is queued.
		/// </summary>
		private void startAnimatingIcon()
		{
			InvokeOnMainThread(delegate
			{
				if (Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState != StateManager.State.NotConnected)
				{
					animatedStatusIcon.start();
					animatedDockIcon.start();
				}
			});
		}
		
		/// <summary>
		/// With no image name, the still image is picked from the state at the time the delegate
		/// runs: status_icon_not_connected when NotConnected, status_icon otherwise.
		/// </summary>
		private void stopAnimatingIcon(string imageName = null)
		{
			InvokeOnMainThread(delegate
			{
				if (imageName == null)
				{
					if (Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState == StateManager.State.NotConnected)
					{
						imageName = "status_icon_not_connected";
					}
					else
					{
						imageName = "status_icon";
					}
				}
				animatedStatusIcon.stop(imageName);
				animatedDockIcon.stop(imageName);
			});
		}
		
		/// <summary>
		/// With launchApp false the helper app is not opened and only the load notification is
		/// posted.
		/// </summary>
		private void loadFinderPlugin(bool launchApp = true)
		{
			// Check last launch date to avoid repetitive launchs
			if (finderPluginLaunchDate != null && NSDate.Now.SecondsSinceReferenceDate - finderPluginLaunchDate.SecondsSinceReferenceDate < 30)
				return;
			
			// Check if the application has been authorized
			string securedFilePath = System.Environment.GetEnvironmentVariable("HOME") + "/.config/hubiC/finderExtensions.perm";
			// The permission file is read as a dictionary; an empty one is used when nothing is
			// loaded.
			NSMutableDictionary securedFile = new NSMutableDictionary(securedFilePath);
			if (securedFile == null)
			{
				securedFile = new NSMutableDictionary();
			}
			NSString authorizedPluginId = (NSString) securedFile.ValueForKey((NSString)"FinderPluginAuthorizationId");
			NSString pluginAuthorization = (NSString) securedFile.ValueForKey((NSString)"FinderPluginAuthorization");
			if (finderPluginLaunchId == (string)authorizedPluginId && (string)pluginAuthorization == "0") {
				// This plug-in has already be authorized. No need to do anything anymore
				return;
			}
			// A different id, as on the first call of each run since the id is random, overwrites
			// the stored id, removes the old authorization and version keys, and saves the file
			// before the helper is launched.
			if (finderPluginLaunchId != (string)authorizedPluginId) {
				// Clean previous authorization
				securedFile.SetValueForKey((NSString)finderPluginLaunchId, (NSString)"FinderPluginAuthorizationId");
				securedFile.Remove((NSString)"FinderPluginAuthorization");
				securedFile.Remove((NSString)"FinderPluginVersion");
				securedFile.WriteToFile(securedFilePath, false);
			}
			securedFile.Dispose();
			
			try
			{
				if (launchApp)
					// The app isn't running, launch it
					NSWorkspace.SharedWorkspace.OpenFile(NSBundle.MainBundle.BundlePath + "/Contents/hubiC-Finder.app");
				// The throttle date is recorded only if opening the helper did not throw.
				finderPluginLaunchDate = new NSDate();
				
				// Post notification : the application is loaded or already running
				NSDistributedNotificationCenter.DefaultCenter.PostNotificationName("loadFinderPluginNotification", NSBundle.MainBundle.BundleIdentifier);
			}
			catch (Exception e)
			{
				Log.Main.Error("Can not load the finder plug-in : {0}", e.ToString());
			}
		}
		
		private void unloadFinderPlugin()
		{
			// Post notification : the plug-in does not have to continue work
			NSDistributedNotificationCenter.DefaultCenter.PostNotificationName("unloadFinderPluginNotification", NSBundle.MainBundle.BundleIdentifier);
			finderPluginLaunchId = null;
		}
		
		private void refreshIcon(string path)
		{
			try
			{
				// Each refresh opens a new Thrift binary connection to the helper on localhost
				// port 7912, makes one call and closes it.
				using (Thrift.Transport.TTransport transport = new Thrift.Transport.TSocket("localhost", 7912))
				{
					Thrift.Protocol.TProtocol protocol = new Thrift.Protocol.TBinaryProtocol(transport);
					HubiCFinder.Client hubicFinderClient = new HubiCFinder.Client(protocol);
					transport.Open();
					hubicFinderClient.refreshIconAtPath(path);
					transport.Close();
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				// A refused connection is treated as nothing listening on the port, so the extension
				// is reloaded without relaunching the helper app. The 30 second throttle limits
				// retries.
				if (socketException.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused)
				{
					// Can not connect to the server : unloaded
					InvokeOnMainThread(delegate
					{
						// Try to load the extension
						loadFinderPlugin(false);
					});
				}
				else
				{
					// Other socket exception
					Log.Main.Warn("Can not refresh icon at " + path + ": "+socketException.StackTrace);
				}
			}
			catch (System.Exception ex)
			{
				// Any other failure is only logged with its stack trace.
				Log.Main.Warn("Can not refresh icon at " + path + ": "+ex.StackTrace);
			}
		}

		/// <summary>
		/// Unknown warn levels fall back to an info message.
		/// </summary>
		private void showNotification(WarnEventArgs e, string context = null)
		{
			switch (e.WarnLevel)
			{
			case WarnEventArgs.eWarnLevel.Info:
				showInfoMessage(e.Message, e.Title, context);
				break;
			case WarnEventArgs.eWarnLevel.Warning:
				showWarningMessage(e.Message, e.Title, context);
				break;
			case WarnEventArgs.eWarnLevel.Error:
				showErrorMessage(e.Message, e.Title, context);
				break;
			default:
				showInfoMessage(e.Message, e.Title, context);
				break;
			}
		}
		
		/// <summary>
		/// Builds size uppercase letters A to Z. Bytes of 234 and above are drawn again because 234
		/// is 9 × 26, so the kept values 0–233 map evenly onto the 26 letters; for example byte 100
		/// gives 100 % 26 = 22, plus 65 is 'W'.
		/// </summary>
		private string RandomString(int size)
		{
			StringBuilder builder = new StringBuilder();
			byte[] buffer = new byte[1];
			for (int i = 0; i < size; ++i)
			{
				do
				{
					random.GetBytes(buffer);
				}
				while (buffer[0] >= 234);
				builder.Append(Convert.ToChar(buffer[0] % 26 + 65));
			}
			return builder.ToString();
		}
		
		#region Events
		/// <summary>
		/// Unlimited accounts show the unlimited label and disable the upgrade item; other accounts
		/// show used and total sizes formatted by Measure and enable it.
		/// </summary>
		private void Model_QuotaEvent(object sender, QuotaEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				if (e.Account == QuotaEventArgs.AccountType.Unlimited)
				{
					usedSpaceDockMenuItem.SetValueForKey((NSString)Translations.QUOTA_UNLIMITED, new NSString("Title"));
					// Disable quota increase button
					upgradeMenuItem.SetValueForKey(new NSNumber(false), new NSString("Enabled"));
				}
				else
				{
					usedSpaceDockMenuItem.SetValueForKey(new NSString(string.Format(Translations.QUOTA_USED, Measure.GetHumanFriendlyValue(e.Used), Measure.GetHumanFriendlyValue(e.Total))), new NSString("Title"));
					// Enable quota increase button
					upgradeMenuItem.SetValueForKey(new NSNumber(true), new NSString("Enabled"));
				}
			});
		}
		
		private void StateManager_StateChangedEvent(object sender, StateChangedEventArgs e)
		{
			// The pool drains Cocoa objects created while this handler runs, such as the
			// notification name strings.
			using (new NSAutoreleasePool())
			{
				// The switch reads the state manager's current state, not the event args:
				// connecting and paused get fixed images, syncing starts the animation, and other
				// states stop it on the state-based default image.
				switch (Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState)
				{
				case StateManager.State.NotConnected:
					this.stopAnimatingIcon("status_icon_not_connected");
					// Tells the Finder helper that the user has logged out.
					NSDistributedNotificationCenter.DefaultCenter.PostNotificationName("loggedOutNotification", NSBundle.MainBundle.BundleIdentifier);
					break;
				case StateManager.State.ConnectionInProgress:
					this.stopAnimatingIcon("status_icon_not_connected");
					break;
				case StateManager.State.Paused:
					this.stopAnimatingIcon("status_icon_paused");
					break;
				case StateManager.State.Idle:
					this.stopAnimatingIcon();
					break;
				case StateManager.State.SynchronizationInProgress:
					this.startAnimatingIcon();
					break;
				default:
					this.stopAnimatingIcon();
					break;
				}
				// Menus are refreshed after every state change, whichever branch ran.
				this.updateSyncMenuItems();
				this.updateStatusIconMenu();
			}
		}
		
		private void Instance_GreetingEvent(object sender, GreetingEventArgs e)
		{
			string greetingMessage = e.Message;
			// Example: a critical greeting with empty text and an update link becomes
			// GREETING_CRITICAL followed by GREETING_UPDATE, shown as an error with the link as
			// context; an empty non-critical greeting with no link shows nothing.
			if (string.IsNullOrEmpty(e.Message) && e.IsCritical)
				greetingMessage = Translations.GREETING_CRITICAL;
			if (!string.IsNullOrEmpty(e.UpdateLink))
				greetingMessage += Translations.GREETING_UPDATE;
			if (!string.IsNullOrEmpty(greetingMessage))
			{
				if (e.IsCritical)
				{
					showErrorMessage(greetingMessage, null, e.UpdateLink);
				}
				else
				{
					showInfoMessage(greetingMessage, null, e.UpdateLink);
				}
			}
		}
		
		private void Model_InitializationDoneEvent (object sender, InitializationDoneEventArgs e)
		{
			// Publication events are subscribed only once the model reports initialization done,
			// not in FinishedLaunching.
			Telmeria.Hubic.Sync.Model.Instance.Publication.PublicationEvent += Publication_PublicationEvent;
		}
		
		private void Publication_PublicationEvent (object sender, Telmeria.Hubic.Sync.AI.Publication.PublicationEventArgs args)
		{
			// Kinds not listed keep Info level and an empty message, yet still produce a
			// notification and an icon refresh.
			WarnEventArgs.eWarnLevel level = WarnEventArgs.eWarnLevel.Info;
			string message = string.Empty;
			string context = null;
			string fileName = System.IO.Path.GetFileName(args.Target.RelativePath);
			switch (args.Kind)
			{
			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.PublicationDone:
				level = WarnEventArgs.eWarnLevel.Info;
				message = String.Format(Translations.PUBLISHED, fileName);
				break;
			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.UnpublicationDone:
				level = WarnEventArgs.eWarnLevel.Info;
				message = String.Format(Translations.UNPUBLISHED, fileName);
				break;
			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.AlreadyPublished:
				level = WarnEventArgs.eWarnLevel.Warning;
				message = String.Format(Translations.ALREADY_PUBLISHED, fileName);
				break;
			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.NotPublished:
				level = WarnEventArgs.eWarnLevel.Warning;
				message = String.Format(Translations.NOT_PUBLISHED, fileName);
				break;
			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.AccountNotActivated:
				level = WarnEventArgs.eWarnLevel.Warning;
				message = Translations.ACCOUNT_NOT_ACTIVATED;
				// This context string goes to NotificationManager together with the warning.
				context = "ResendActivationMail";
				break;

			case Telmeria.Hubic.Sync.AI.Publication.PublicationEventKind.PublicationFailed:
				level = WarnEventArgs.eWarnLevel.Error;
				message = String.Format(Translations.PUBLISH_ERROR, fileName);
				break;
			}
			showNotification(new WarnEventArgs(level, Translations.APP_NAME, message), context);
			
			// The target's container name selects the synchronized directory; its local path
			// joined with the relative path gives the file whose Finder icon is refreshed.
			SynchronizedDir syncDir = Telmeria.Hubic.Sync.Model.Instance.PathController.GetSynchronizedDirByName(args.Target.IContainer.Name);
			string localPath = Telmeria.Hubic.Sync.RootPathController.Combine(syncDir.LocalPath, args.Target.RelativePath);
			refreshIcon(localPath);
		}
		
		private void Model_ConflictEvent (object sender, ConflictEventArgs e)
		{
			string conflictMessage = Translations.CONFLICT_DETECTED_DETAIL;
			// The name is the part after the last '/': "docs/a/b.txt" gives "b.txt", and a path
			// with no '/' is kept whole because -1 + 1 is 0.
			string name = e.First.RelativePath.Substring(e.First.RelativePath.LastIndexOf('/') + 1);
			// Kinds not listed keep the generic detail message; every message is formatted with
			// the file name.
			switch (e.Kind)
			{
			case ConflictEventArgs.ConflictKind.MultipleFilenameCase:
				conflictMessage = Translations.CASE_CONFLICT_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.IllegalName:
				conflictMessage = Translations.ILLEGAL_NAME_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.UnsolvedName:
				conflictMessage = Translations.UNSOLVED_NAME_ERROR;
				break;
			case ConflictEventArgs.ConflictKind.NameTooLong:
				conflictMessage = Translations.TOO_LONG_NAME_ERROR;
				break;
			}
			showWarningMessage(String.Format(conflictMessage, name), Translations.CONFLICT_DETECTED);
		}
		
		private void Model_WarnEvent (object sender, WarnEventArgs e)
		{
			showNotification(e);
		}
		
		private void Model_SynchronizationStatusEvent (object sender, SynchronizationStatusEventArgs e)
		{
			switch (e.Status)
			{
			// Started does nothing here beyond the menu update at the end.
			case SynchronizationStatusEventArgs.eStatus.Started:
				{
					break;
				}
			case SynchronizationStatusEventArgs.eStatus.Unstarted:
			case SynchronizationStatusEventArgs.eStatus.Finished:
			case SynchronizationStatusEventArgs.eStatus.Stopped:
				{
					try
					{
						// When a run ends or is stopped, the default folder's icon is refreshed;
						// failures before initialization are swallowed.
						string defaultPath = Telmeria.Hubic.Sync.Model.Instance.PathController.GetSynchronizedDirByName("default").LocalPath;
						refreshIcon(defaultPath);
					}
					catch (System.Exception)
					{
						// Do nothing avoid crash when opening folder before the application is initialized
					}
					break;
				}
			case SynchronizationStatusEventArgs.eStatus.UpdateProgression:
				{
					refreshIcon(e.Target.LocalPath);
					break;
				}
			case SynchronizationStatusEventArgs.eStatus.DiskSpaceFailed:
				{
					// Disk space and quota failures go through Model_WarnEvent as error
					// notifications.
					Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.Error, Translations.APP_NAME, string.Format(Translations.DISK_SPACE_NEEDED, Measure.GetHumanFriendlyValue(e.BytesNeeded), e.Target.LocalPath)));
					break;
				}
			case SynchronizationStatusEventArgs.eStatus.QuotaExceeded:
				{
					Model_WarnEvent(this, new WarnEventArgs(WarnEventArgs.eWarnLevel.Error, Translations.APP_NAME, Translations.QUOTA_EXCEEDED));
					break;
				}
			}
			// Runs for every status, including ones not listed.
			this.updateSyncMenuItems();
		}
		
		private void Model_SynchronizedDirChanged (object sender, SynchronizedDirChangedEventArgs e)
		{
			// Send a system notification to update synchronized folder on the finder plug-in
			NSDistributedNotificationCenter.DefaultCenter.PostNotificationName("synchronizedFolderChangedNotification", NSBundle.MainBundle.BundleIdentifier);
		}

		#endregion
		
		#region Actions
		[Action ("connection:")]
		private void connection (NSMenuItem sender)
		{
			// Connecting only shows a reset main window when logged out and no connection is
			// already in progress.
			if (!isLogged() && Telmeria.Hubic.Sync.Model.Instance.StateManager.CurrentState != StateManager.State.ConnectionInProgress)
			{
				this.showMainWindow(true);
			}
		}

		[Action ("disconnection:")]
		private void disconnection (NSMenuItem sender)
		{
			try
			{
				// Windows are closed before Disconnect so none stay open after the session ends;
				// an exception from either step is ignored.
				closeWindows();
				Telmeria.Hubic.Sync.Model.Instance.Disconnect();
			}
			catch (System.Exception)
			{
				// If anything goes wrong : just go back
			}
		}

		[Action ("openFolder:")]
		private void openFolder (NSMenuItem sender)
		{
			this.OpenSynchronizedFolder();
		}

		/// <summary>
		/// Passes the web app URL to Process.Start.
		/// </summary>
		[Action ("goToWebsite:")]
		private void goToWebsite (NSMenuItem sender)
		{
			// Open the webapp site
			System.Diagnostics.Process.Start(Telmeria.Hubic.Sync.Model.Instance.WebAppUrl);
		}
		
		[Action ("toggleSync:")]
		private void toggleSync (NSMenuItem sender)
		{
			// Toggling needs a logged-in state and an API proxy; the menu is refreshed right away
			// instead of waiting for a state event.
			if (this.isLogged() && Telmeria.Hubic.Sync.Model.Instance.ApiProxy != null)
			{
				Telmeria.Hubic.Sync.Model.Instance.StateManager.IsPaused = !Telmeria.Hubic.Sync.Model.Instance.StateManager.IsPaused;
				this.updateSyncMenuItems();
			}
		}

		[Action ("syncNow:")]
		private void syncNow (NSMenuItem sender)
		{
			try
			{
				// Any failure, including a null ApiProxy, is ignored.
				Telmeria.Hubic.Sync.Model.Instance.ApiProxy.SynchronizeNow();
			}
			catch (System.Exception)
			{
				// If anything goes wrong : do nothing
			}
		}

		#region Windows
		[Action ("openSettings:")]
		private void openSettings (NSMenuItem sender)
		{
			// Settings are only reachable when logged in; loadSettings reloads the values each
			// time the window is shown.
			if (!this.isLogged())
			{
				return;
			}
			// When this action is called, the settings window can not be open yet (invisible menu otherwise)
			if (settingsWindowController == null)
			{
				settingsWindowController = new SettingsWindowController();
			}
			settingsWindowController.loadSettings();
			settingsWindowController.Window.MakeKeyAndOrderFront(this);
			this.SetApplicationActive();
		}

		[Action ("syncStatus:")]
		private void syncStatus (NSMenuItem sender)
		{
			if (!this.isLogged())
			{
				return;
			}
			// When this action is called, the status window can not be open yet (invisible menu otherwise)
			if (statusWindowController == null)
			{
				statusWindowController = new StatusWindowController();
			}
			// The status view is reset every time the window is opened.
			statusWindowController.ResetView();
			statusWindowController.Window.MakeKeyAndOrderFront(this);
			this.SetApplicationActive();
		}

		[Action ("needMoreSpace:")]
		private void needMoreSpace (NSMenuItem sender)
		{
			// The upgrade page opens only when logged in.
			if (!this.isLogged())
			{
				return;
			}
			// Open the upgrade page
			System.Diagnostics.Process.Start(Telmeria.Hubic.Sync.Model.Instance.UpgradeUrl);
		}

		[Action ("about:")]
		private void about (NSMenuItem sender)
		{
			// When this action is called, the about window can not be open yet (invisible menu otherwise)
			if (aboutWindowController == null) {
				aboutWindowController = new AboutWindowController();
			}
			aboutWindowController.Window.MakeKeyAndOrderFront(this);
			this.SetApplicationActive();
		}
		#endregion
		#region Dock menu only
		/// <summary>
		/// Quits at once when logged out. When logged in it asks first, and only the first button
		/// ("Yes") terminates.
		/// </summary>
		[Action ("quit:")]
		private void quit (NSMenuItem sender)
		{
			if (!this.isLogged())
			{
				NSApplication.SharedApplication.Terminate(sender);
				return;
			}
			NSAlert alert = new NSAlert();
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = Translations.ACTION_QUIT;
			alert.AddButton(Translations.YES);
			alert.AddButton(Translations.NO);
			alert.BeginSheetForResponse (null, delegate(int obj)
			{
				if (obj == (int)NSAlertButtonReturn.First)
				{
					NSApplication.SharedApplication.Terminate(sender);
				}
			});
		}
		#endregion
		#endregion
	}
}
