/*
 * Runs the settings window loaded from the "SettingsWindow" nib. Each constructor calls
 * Initialize, which builds the Yes/No confirmation alert, the directory picker and the toolbar
 * delegate, and subscribes to the model's quota event; Dispose releases these and unsubscribes.
 * WindowDidLoad translates every text, attaches the toolbar delegate and the interval field's
 * change handler, and shows the account pane. loadSettings copies GlobalOptions.Instance and the
 * "default" synchronized directory into the controls, and does nothing while Window is null. Each
 * control action writes to GlobalOptions.Instance or to that directory as soon as it fires.
 */
using System;
using System.Linq;
using System.IO;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.Miscellaneous;

namespace Telmeria.Hubic.MacOS
{
	/// <summary>
	/// The settings window controller.
	/// </summary>
	[Register ("SettingsWindowController")]
	public class SettingsWindowController : NSWindowController
	{
		// Alert
		private NSAlert alert;
		/// <summary>
		/// Yes is added first, so a click on it makes the alert return NSAlertButtonReturn.First,
		/// which is what resetAllSettings checks.
		/// </summary>
		private NSButton alertYesButton;
		/// <summary>
		/// A click on No returns a code other than First, so resetAllSettings leaves the options as
		/// they were.
		/// </summary>
		private NSButton alertNoButton;
		
		// Other UI Items
		private NSOpenPanel chooseDirectoryPanel;
		
		// Child controllers
		private SyncFolderListWindowController folderListWindowController;
		
		// Toolbar delegate
		private SettingsWindowToolbarDelegate toolbarDelegate;
		
		// Quota handler, removed from the model at Dispose
		private EventHandler<QuotaEventArgs> quotaHandler;

		#region [Outlets]

		/// <summary>
		/// The nib sets these outlets when the window loads, and each stays null until then. Any
		/// method that writes to them needs WindowDidLoad to have run first.
		/// </summary>
		[Outlet]
		private NSToolbar toolbar { get; set; }

		[Outlet]
		private NSToolbarItem accountSettingsToolbarButton { get; set; }

		[Outlet]
		private NSToolbarItem advancedSettingsToolbarButton { get; set; }

		[Outlet]
		private NSView accountSettingsView { get; set; }

		[Outlet]
		private NSTextField accountSettingsInformationsLabel { get; set; }

		[Outlet]
		private NSTextField accountSettingsAccountLabel { get; set; }

		[Outlet]
		private NSTextField accountSettingsAccountValue { get; set; }

		[Outlet]
		private NSTextField accountSettingsStatusLabel { get; set; }

		[Outlet]
		private NSTextField accountSettingsStatusValue { get; set; }

		[Outlet]
		private NSTextField accountSettingsConfigurationLabel { get; set; }

		[Outlet]
		private NSTextField accountSettingsSyncedFolderLabel { get; set; }

		[Outlet]
		private NSTextField accountSettingsSyncedFolderField { get; set; }

		[Outlet]
		private NSButton accountSettingsSyncedFolderButton { get; set; }

		[Outlet]
		private NSTextField accountSettingsFoldersToSyncLabel { get; set; }

		[Outlet]
		private NSButton accountSettingsFoldersToSyncButton { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalLabel { get; set; }

		/// <summary>
		/// Typing here stores the interval through updateSyncTime, which is called from the Changed
		/// handler attached in WindowDidLoad.
		/// </summary>
		[Outlet]
		private NSTextField accountSettingsTimeIntervalField { get; set; }

		/// <summary>
		/// Shows the stored interval followed by the translated minutes word, for example 15 gives
		/// "15 " plus MINUTES. It is rewritten after every change to the interval.
		/// </summary>
		[Outlet]
		private NSTextField accountSettingsTimeIntervalDynamicLabel { get; set; }

		/// <summary>
		/// Moving the slider updates the stored interval and the dynamic label but does not rewrite
		/// accountSettingsTimeIntervalField. Typing in the field does move the slider.
		/// </summary>
		[Outlet]
		private NSSlider accountSettingsTimeIntervalSlider { get; set; }

		/// <summary>
		/// Five tick captions under the slider. Their text comes only from the translations set in
		/// WindowDidLoad.
		/// </summary>
		[Outlet]
		private NSTextField accountSettingsTimeIntervalTick1 { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalTick2 { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalTick3 { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalTick4 { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalTick5 { get; set; }

		[Outlet]
		private NSTextField accountSettingsTimeIntervalUnitLabel { get; set; }

		[Outlet]
		private NSView advancedSettingsView { get; set; }

		[Outlet]
		private NSTextField advancedSettingsSystemLabel { get; set; }

		[Outlet]
		private NSButton advancedSettingsSendReportsButton { get; set; }

		[Outlet]
		private NSButton advancedSettingsNotificationsButton { get; set; }

		[Outlet]
		private NSButton resetButton { get; set; }

		#endregion

		#region [Constructeur]

		/// <summary>
		/// Constructor with a native pointer.
		/// </summary>
		/// <param name='handle'>
		/// A native pointer.
		/// </param>
		public SettingsWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		/// <summary>
		/// Constructor with a coder.
		/// </summary>
		/// <param name='coder'>
		/// A coder.
		/// </param>
		[Export ("initWithCoder:")]
		public SettingsWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Builds a new settings window controller for a specified settings window nib.
		/// </summary>
		public SettingsWindowController () : base ("SettingsWindow")
		{
			// base ("SettingsWindow") names the nib that this controller's window comes from. As
			// with the other constructors, Initialize runs before any outlet exists.
			Initialize ();
		}

		/// <summary>
		/// Builds only objects that don't need the nib. The quota delegate is kept in quotaHandler
		/// because Dispose has to pass that same instance to unsubscribe from the model singleton.
		/// </summary>
		void Initialize ()
		{
			// Sheets
			alert = new NSAlert ();
			// Swapping these two calls would make No return First, which would turn a "No" into a
			// reset in resetAllSettings.
			alertYesButton = alert.AddButton (Translations.YES);
			alertNoButton = alert.AddButton (Translations.NO);
			
			// Open file dialog.
			chooseDirectoryPanel = NSOpenPanel.OpenPanel;
			// The panel's options are set through key-value coding with boxed NSNumber booleans,
			// not through typed properties.
			NSNumber boolTrue = new NSNumber (true);
			NSNumber boolFalse = new NSNumber (false);
			// The picker allows one directory and no files, and lets the user create folders.
			// changeSyncedFolder still checks that exactly one URL came back.
			chooseDirectoryPanel.SetValueForKey (boolTrue, new NSString ("CanChooseDirectories"));
			chooseDirectoryPanel.SetValueForKey (boolFalse, new NSString ("CanChooseFiles"));
			chooseDirectoryPanel.SetValueForKey (boolFalse, new NSString ("AllowsMultipleSelection"));
			chooseDirectoryPanel.SetValueForKey (boolTrue, new NSString ("CanCreateDirectories"));
			
			// Toolbar delegate
			toolbarDelegate = new SettingsWindowToolbarDelegate ();
			
			// Handle event 
			Model.Instance.QuotaEvent += quotaHandler = delegate {
				// The handler runs on the main thread, after the action that built this controller
				// has loaded the nib whose outlets updateAccountUI writes to.
				InvokeOnMainThread (delegate {
					// Refreshes only the login and quota fields. The quota is read again from
					// Model.Instance.CurrentQuota, not taken from the event arguments.
					updateAccountUI ();
				});
			};
		}

		//! \cond CCodeComment				
		private void ReleaseDesignerOutlets ()
		{
			// Each outlet is disposed and set to null behind a null check. Outlets the nib never
			// set are skipped, and a second call does nothing.
			if (toolbar != null) {
				toolbar.Dispose ();
				toolbar = null;
			}
			if (accountSettingsToolbarButton != null) {
				accountSettingsToolbarButton.Dispose ();
				accountSettingsToolbarButton = null;
			}
			if (advancedSettingsToolbarButton != null) {
				advancedSettingsToolbarButton.Dispose ();
				advancedSettingsToolbarButton = null;
			}
			if (accountSettingsView != null) {
				accountSettingsView.Dispose ();
				accountSettingsView = null;
			}
			if (accountSettingsInformationsLabel != null) {
				accountSettingsInformationsLabel.Dispose ();
				accountSettingsInformationsLabel = null;
			}
			if (accountSettingsAccountLabel != null) {
				accountSettingsAccountLabel.Dispose ();
				accountSettingsAccountLabel = null;
			}
			if (accountSettingsAccountValue != null) {
				accountSettingsAccountValue.Dispose ();
				accountSettingsAccountValue = null;
			}
			if (accountSettingsStatusLabel != null) {
				accountSettingsStatusLabel.Dispose ();
				accountSettingsStatusLabel = null;
			}
			if (accountSettingsStatusValue != null) {
				accountSettingsStatusValue.Dispose ();
				accountSettingsStatusValue = null;
			}
			if (accountSettingsConfigurationLabel != null) {
				accountSettingsConfigurationLabel.Dispose ();
				accountSettingsConfigurationLabel = null;
			}
			if (accountSettingsSyncedFolderLabel != null) {
				accountSettingsSyncedFolderLabel.Dispose ();
				accountSettingsSyncedFolderLabel = null;
			}
			if (accountSettingsSyncedFolderField != null) {
				accountSettingsSyncedFolderField.Dispose ();
				accountSettingsSyncedFolderField = null;
			}
			if (accountSettingsSyncedFolderButton != null) {
				accountSettingsSyncedFolderButton.Dispose ();
				accountSettingsSyncedFolderButton = null;
			}
			if (accountSettingsFoldersToSyncLabel != null) {
				accountSettingsFoldersToSyncLabel.Dispose ();
				accountSettingsFoldersToSyncLabel = null;
			}
			if (accountSettingsFoldersToSyncButton != null) {
				accountSettingsFoldersToSyncButton.Dispose ();
				accountSettingsFoldersToSyncButton = null;
			}
			if (accountSettingsTimeIntervalLabel != null) {
				accountSettingsTimeIntervalLabel.Dispose ();
				accountSettingsTimeIntervalLabel = null;
			}
			if (accountSettingsTimeIntervalField != null) {
				accountSettingsTimeIntervalField.Dispose ();
				accountSettingsTimeIntervalField = null;
			}
			if (accountSettingsTimeIntervalDynamicLabel != null) {
				accountSettingsTimeIntervalDynamicLabel.Dispose ();
				accountSettingsTimeIntervalDynamicLabel = null;
			}
			if (accountSettingsTimeIntervalSlider != null) {
				accountSettingsTimeIntervalSlider.Dispose ();
				accountSettingsTimeIntervalSlider = null;
			}
			if (accountSettingsTimeIntervalTick1 != null) {
				accountSettingsTimeIntervalTick1.Dispose ();
				accountSettingsTimeIntervalTick1 = null;
			}
			if (accountSettingsTimeIntervalTick2 != null) {
				accountSettingsTimeIntervalTick2.Dispose ();
				accountSettingsTimeIntervalTick2 = null;
			}
			if (accountSettingsTimeIntervalTick3 != null) {
				accountSettingsTimeIntervalTick3.Dispose ();
				accountSettingsTimeIntervalTick3 = null;
			}
			if (accountSettingsTimeIntervalTick4 != null) {
				accountSettingsTimeIntervalTick4.Dispose ();
				accountSettingsTimeIntervalTick4 = null;
			}
			if (accountSettingsTimeIntervalTick5 != null) {
				accountSettingsTimeIntervalTick5.Dispose ();
				accountSettingsTimeIntervalTick5 = null;
			}
			if (accountSettingsTimeIntervalUnitLabel != null) {
				accountSettingsTimeIntervalUnitLabel.Dispose ();
				accountSettingsTimeIntervalUnitLabel = null;
			}
			if (advancedSettingsView != null) {
				advancedSettingsView.Dispose ();
				advancedSettingsView = null;
			}
			if (advancedSettingsSystemLabel != null) {
				advancedSettingsSystemLabel.Dispose ();
				advancedSettingsSystemLabel = null;
			}
			if (advancedSettingsSendReportsButton != null) {
				advancedSettingsSendReportsButton.Dispose ();
				advancedSettingsSendReportsButton = null;
			}
            if (advancedSettingsNotificationsButton != null)
            {
                advancedSettingsNotificationsButton.Dispose();
                advancedSettingsNotificationsButton = null;
            }
            if (resetButton != null)
            {
                resetButton.Dispose();
                resetButton = null;
            }
        }
		//! \endcond
				
		#endregion

		#region [NSWindowController]

		/// <summary>
		/// Window did load callback.
		/// </summary>
		public override void WindowDidLoad ()
		{
			// Every outlet below has been set by the nib by this point, so the texts can be
			// written.
			base.WindowDidLoad ();
			
			// Translations
			Window.SetValueForKey ((NSString)Translations.SETTINGS, new NSString ("Title"));
			// The two toolbar item labels are set through their Label property, not through
			// key-value coding.
			accountSettingsToolbarButton.Label = Translations.ACCOUNT;
			advancedSettingsToolbarButton.Label = Translations.ADVANCED_SETTINGS;
			accountSettingsInformationsLabel.SetValueForKey ((NSString)Translations.INFORMATIONS, new NSString ("StringValue"));
			accountSettingsAccountLabel.SetValueForKey ((NSString)Translations.CURRENT_ACCOUNT, new NSString ("StringValue"));
			accountSettingsStatusLabel.SetValueForKey ((NSString)Translations.ACCOUNT_DATA, new NSString ("StringValue"));
			accountSettingsConfigurationLabel.SetValueForKey ((NSString)Translations.CONFIGURATION, new NSString ("StringValue"));
			accountSettingsSyncedFolderLabel.SetValueForKey ((NSString)Translations.HUBIC_FOLDER_PATH, new NSString ("StringValue"));
			accountSettingsFoldersToSyncLabel.SetValueForKey ((NSString)Translations.SELECTIVE_SYNC, new NSString ("StringValue"));
			accountSettingsFoldersToSyncButton.SetValueForKey ((NSString)Translations.BTN_CHOOSE, new NSString ("Title"));
			accountSettingsTimeIntervalLabel.SetValueForKey ((NSString)Translations.SYNCHRONIZATION_DELAY, new NSString ("StringValue"));
			accountSettingsTimeIntervalUnitLabel.SetValueForKey ((NSString)Translations.MINUTES, new NSString ("StringValue"));
			// Starts blank; updateTimeIntervalDynamicLabel fills it from the saved interval when
			// loadSettings runs.
			accountSettingsTimeIntervalDynamicLabel.SetValueForKey ((NSString)string.Empty, new NSString ("StringValue"));
			accountSettingsTimeIntervalTick1.SetValueForKey ((NSString)Translations.ACCOUNT_SETTINGS_TIME_INTERVAL_TICK1, new NSString ("StringValue"));
			accountSettingsTimeIntervalTick2.SetValueForKey ((NSString)Translations.ACCOUNT_SETTINGS_TIME_INTERVAL_TICK2, new NSString ("StringValue"));
			accountSettingsTimeIntervalTick3.SetValueForKey ((NSString)Translations.ACCOUNT_SETTINGS_TIME_INTERVAL_TICK3, new NSString ("StringValue"));
			accountSettingsTimeIntervalTick4.SetValueForKey ((NSString)Translations.ACCOUNT_SETTINGS_TIME_INTERVAL_TICK4, new NSString ("StringValue"));
			accountSettingsTimeIntervalTick5.SetValueForKey ((NSString)Translations.ACCOUNT_SETTINGS_TIME_INTERVAL_TICK5, new NSString ("StringValue"));
			advancedSettingsSystemLabel.SetValueForKey ((NSString)Translations.SYSTEM, new NSString ("StringValue"));
			advancedSettingsSendReportsButton.SetValueForKey ((NSString)Translations.ALLOW_BUG_REPORTING, new NSString ("Title"));
            advancedSettingsNotificationsButton.SetValueForKey ((NSString)Translations.DISPLAY_NOTIFICATIONS, new NSString ("Title"));
            resetButton.SetValueForKey ((NSString)Translations.RESET_DEFAULT_SETTINGS, new NSString ("Title"));
			
			// Set up toolbar delegate.
			toolbar.Delegate = toolbarDelegate;
			
			// SyncTime event.
			accountSettingsTimeIntervalField.Changed += (sender, e) => {
				// Null is passed because updateSyncTime reads the field outlet and never uses its
				// sender.
				updateSyncTime (null);
			};
			
			// Display account settings view by default.
			showAccountSettings (null);
		}
		
		/// <summary>
		/// Releases the controller's resources.
		/// </summary>
		/// <param name='disposing'>
		/// Is disposing.
		/// </param>
		protected override void Dispose (bool disposing)
		{
			// Releases what Initialize created and removes quotaHandler. Without that, the model
			// singleton would keep calling into a disposed controller.
			alert.Dispose ();
			// The folder list controller exists only after chooseFoldersToSync has run once, which
			// is why it is checked for null.
			if (folderListWindowController != null) {
				folderListWindowController.Dispose ();
			}
			toolbarDelegate.Dispose ();
			Model.Instance.QuotaEvent -= quotaHandler;
			base.Dispose (disposing);
		}
		
		#endregion
		
		#region [Accesseurs]
		
		/// <summary>
		/// Gets the window.
		/// </summary>
		new public SettingsWindow Window {
			// Casts the base window to SettingsWindow. A null window casts to null, and
			// loadSettings tests for that.
			get { return (SettingsWindow)base.Window; }
		}
		
		#endregion
		
		#region [Méthodes]	
		
		/// <summary>
		/// Loads the settings.
		/// </summary>
		public void loadSettings ()
		{
			// Skipped while there is no window, because every outlet written below would still be
			// unset. resetAllSettings also calls this after loading the defaults.
			if (Window != null) {
				// Syncing folder.
				accountSettingsSyncedFolderField.SetValueForKey ((NSString)Model.Instance.PathController.GetSynchronizedDirByName ("default").LocalPath, new NSString ("StringValue"));
				// Sync time.
				NSNumber syncTime = new NSNumber (GlobalOptions.Instance.TimeBetweenSynchronization);
				// The field and the slider get the same stored number; for example, 30 gives the
				// text "30" and a slider value of 30.
				accountSettingsTimeIntervalField.SetValueForKey ((NSString)syncTime.StringValue, new NSString ("StringValue"));
				accountSettingsTimeIntervalSlider.IntValue = syncTime.IntValue;
				// Update error report.
				advancedSettingsSendReportsButton.State = GlobalOptions.Instance.AllowBugReporting ? NSCellStateValue.On : NSCellStateValue.Off;
                // Update notifications.
                advancedSettingsNotificationsButton.State = GlobalOptions.Instance.DisplayBalloons ? NSCellStateValue.On : NSCellStateValue.Off;
                // Update account ui.
				updateAccountUI ();
				// Update time interval dynamic value.
				updateTimeIntervalDynamicLabel ();
			}
		}
		
		/// <summary>
		/// Updates the account user interface.
		/// </summary>
		private void updateAccountUI ()
		{
			// User name.
			accountSettingsAccountValue.SetValueForKey ((NSString)Model.Instance.Option.Identifiers.Login, new NSString ("StringValue"));
			// Quota
			QuotaEventArgs currentQuota = Model.Instance.CurrentQuota;
			// A null quota shows QUOTA_UNKNOWN.
			if (currentQuota != null) {
				// Only Unlimited accounts show the used amount alone. Any other account type fills
				// ACCOUNT_QUOTA_LIMITED with the used amount and then the total, each made
				// readable by Measure.GetHumanFriendlyValue.
				if (currentQuota.Account == QuotaEventArgs.AccountType.Unlimited) {
					accountSettingsStatusValue.SetValueForKey ((NSString)(String.Format (Translations.ACCOUNT_QUOTA_UNLIMITED, 
                        Measure.GetHumanFriendlyValue (currentQuota.Used))), new NSString ("StringValue"));
				} else {
					accountSettingsStatusValue.SetValueForKey ((NSString)(String.Format (Translations.ACCOUNT_QUOTA_LIMITED, 
                        Measure.GetHumanFriendlyValue (currentQuota.Used), 
                        Measure.GetHumanFriendlyValue (currentQuota.Total))), new NSString ("StringValue"));
				}
			} else {
				accountSettingsStatusValue.SetValueForKey ((NSString)(Translations.QUOTA_UNKNOWN), new NSString ("StringValue"));
			}
		}
		
		/// <summary>
		/// Reads the stored option, not a control, so the label always shows what was saved. The
		/// format "{0} {1}" turns 10 into "10 " followed by MINUTES. The null check skips the
		/// update before the nib has loaded.
		/// </summary>
		private void updateTimeIntervalDynamicLabel ()
		{
			if (accountSettingsTimeIntervalDynamicLabel != null) {
				accountSettingsTimeIntervalDynamicLabel.SetValueForKey ((NSString)(string.Format ("{0} {1}", GlobalOptions.Instance.TimeBetweenSynchronization, Translations.MINUTES)), new NSString ("StringValue"));
			}
		}
		#endregion
		
		#region [Actions]

		#region Tool bar
		/// <summary>
		/// Shows the account pane and hides the advanced one, then selects the matching toolbar
		/// item so the highlighted item matches the visible pane.
		/// </summary>
		[Action ("showAccountSettings:")]
		private void showAccountSettings (NSToolbarItem sender)
		{
			accountSettingsView.Hidden = false;
			advancedSettingsView.Hidden = true;
			toolbar.SelectedItemIdentifier = accountSettingsToolbarButton.Identifier;
		}
		
		/// <summary>
		/// Does the opposite of showAccountSettings: shows the advanced pane, hides the account
		/// pane and selects the advanced toolbar item.
		/// </summary>
		[Action ("showAdvancedSettings:")]
		private void showAdvancedSettings (NSToolbarItem sender)
		{
			accountSettingsView.Hidden = true;
			advancedSettingsView.Hidden = false;
			toolbar.SelectedItemIdentifier = advancedSettingsToolbarButton.Identifier;
		}
		
		#endregion
		
		#region Account

		[Action ("updateSyncTime:")]
		private void updateSyncTime (NSTextField sender)
		{
			// A negative number or a value that does not parse reads as 0. The slider and the
			// dynamic label follow the field.
			GlobalOptions.Instance.TimeBetweenSynchronization = (uint)Math.Max (0, accountSettingsTimeIntervalField.IntegerValue);
			// For example, "20" stores 20, moves the slider to 20 and sets the label to "20 " plus
			// MINUTES.
			accountSettingsTimeIntervalSlider.IntValue = (int)GlobalOptions.Instance.TimeBetweenSynchronization;
			updateTimeIntervalDynamicLabel ();
		}
		
		[Action ("updateSyncTimeInterval:")]
		private void updateSyncTimeInterval (NSSlider sender)
		{
			// The slider's whole-number value is stored unchanged. The text field is not
			// rewritten, so it can show a different number until loadSettings runs again.
			GlobalOptions.Instance.TimeBetweenSynchronization = (uint)sender.IntValue;
			updateTimeIntervalDynamicLabel ();
		}
		
		#endregion

		#region [Advanced Settings]
		
		[Action ("showOrHideBubbles:")]
		private void showOrHideBubbles (NSButton sender)
		{
			// Stores true only when the checkbox is On; Off and mixed both store false. The
			// outlet's state is read, not the sender's.
			GlobalOptions.Instance.DisplayBalloons = advancedSettingsNotificationsButton.State == NSCellStateValue.On;
		}
		
		[Action ("authorizeSendReports:")]
		private void authorizeSendReports (NSButton sender)
		{
			// As with notifications, only the On state stores true, and the outlet's state is
			// read, not the sender's.
			GlobalOptions.Instance.AllowBugReporting = advancedSettingsSendReportsButton.State == NSCellStateValue.On;
		}
		
		#endregion
		
		#region [General]
		
		[Action ("changeSyncedFolder:")]
		private void changeSyncedFolder (NSButton sender)
		{
			// Shows the panel as a sheet on this window. The lambda runs once the panel closes and
			// receives the clicked button's code in result.
			chooseDirectoryPanel.BeginSheet (Window, (result => {
				// Cancel, or any code other than Ok, leaves both the field and the stored
				// directory unchanged.
				if (result == (int)NSPanelButtonType.Ok) {
					NSUrl[] selectedUrls = chooseDirectoryPanel.Urls;
					// Any count other than one is ignored, even though the panel allows only one
					// selection.
					if (selectedUrls.Count () == 1) {
						// The URL's RelativePath is used as the local directory path.
						string selectedDir = selectedUrls.ElementAt (0).RelativePath;
						// The field shows the new path before the directory is created or saved;
						// if the steps below fail it shows the folder in use again.
						accountSettingsSyncedFolderField.SetValueForKey ((NSString)selectedDir, new NSString ("StringValue"));
						try {
							// An existing folder is reused. CreateDirectory also creates any
							// missing parent folders.
							if (!Directory.Exists (selectedDir)) {
								Directory.CreateDirectory (selectedDir);
							}
							// Only the "default" synchronized directory is changed: it gets the
							// new path, is marked active and is saved. An exception thrown
							// anywhere from here on lands in the catch.
							var dir = Model.Instance.PathController.GetSynchronizedDirByName ("default");
                            dir.LocalPath = selectedDir;
							dir.IsActive = true;
							dir.Save ();
						} catch (Exception e) {
							// A folder that can't be created or saved leaves the folder in use
							// as it was, and the error is shown.
							accountSettingsSyncedFolderField.SetValueForKey ((NSString)Model.Instance.PathController.GetSynchronizedDirByName ("default").LocalPath, new NSString ("StringValue"));
							// The error uses a new alert with no added buttons, so the shared
							// confirmation alert's buttons and text stay as they were.
							NSAlert error = new NSAlert ();
							error.AlertStyle = NSAlertStyle.Warning;
							error.MessageText = string.Format (Translations.SAVING_ERROR, e.Message);
							error.BeginSheet (Window);
						}
					}
				}
			}));
		}

		[Action ("chooseFoldersToSync:")]
		private void chooseFoldersToSync (NSButton sender)
		{
			// Created on first use and reused afterwards. Dispose releases it if it was created.
			if (folderListWindowController == null) {
				folderListWindowController = new SyncFolderListWindowController ();
			}
			// The child window is opened against this controller's window each time the button is
			// used.
			folderListWindowController.open (Window, null);
		}

		[Action ("resetAllSettings:")]
		private void resetAllSettings (NSButton sender)
		{
			// The shared alert from Initialize is reused, so its style and message are set again
			// on every call.
			alert.AlertStyle = NSAlertStyle.Warning;
			alert.MessageText = Translations.REINIT_OPTIONS;
			alert.BeginSheetForResponse (Window, obj => {
				// The first button added is Yes.
				if (obj == (int)NSAlertButtonReturn.First) {
					// Loads the defaults into GlobalOptions, then loadSettings copies them back
					// into the field, the slider, both checkboxes and the dynamic label.
					GlobalOptions.Instance.LoadDefaultValues ();
					loadSettings ();
				}
			});
		}
		#endregion
		#endregion
	}
}
