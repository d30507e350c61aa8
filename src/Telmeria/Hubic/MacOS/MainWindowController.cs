/*
 * Runs a first-run setup wizard inside one window: pick sign-in or new account, authenticate or
 * create an account (with a terms sheet), optionally recover a password, choose the sync folder,
 * then show a slideshow. At most one step view sits in the content view at a time, because every
 * transition calls removeSubviews before adding the next view. Network calls run on background
 * threads with their own autorelease pool. They disable the affected controls first and send every
 * UI change back through InvokeOnMainThread. The countries map and
 * showSyncFolderViewFromAccountCreation carry state between steps, and both they and the outlets
 * must be set up by WindowDidLoad before resetViews or any action runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.Miscellaneous;
using Telmeria.Hubic.Sync.Database;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.IO;

namespace Telmeria.Hubic.MacOS
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so the nib can
    /// instantiate it and connect its outlets and actions.
    /// </summary>
    [Register ("MainWindowController")]
    public class MainWindowController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public MainWindowController (IntPtr handle) : base(handle)
        {
            // All three constructors end in Initialize, so the delegate, alert and folder panel
            // exist however the controller is created.
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public MainWindowController (NSCoder coder) : base(coder)
        {
            Initialize ();
        }
        
        // Call to load from the XIB/NIB file
        public MainWindowController () : base ("MainWindow")
        {
            Initialize ();
        }

        #endregion
        
        //strongly typed window accessor
        public new MainWindow Window {
            // The new modifier hides the base property so callers get the typed window. The cast
            // throws if the nib's window is not a MainWindow.
            get {
                return (MainWindow)base.Window;
            }
        }

        /// <summary>
        /// Built in Initialize, installed as the window delegate, and released in Dispose.
        /// </summary>
        private MainWindowDelegate windowDelegate;
        /// <summary>
        /// One alert is shared by showError and showMessage. Each call overwrites its style and
        /// text before showing it, so only the latest message is displayed.
        /// </summary>
        private NSAlert alert;
        /// <summary>
        /// Configured once in Initialize to pick a single directory, and reused by every
        /// chooseSyncFolder call.
        /// </summary>
        private NSOpenPanel chooseDirectoryPanel;
        /// <summary>
        /// Created on the first chooseSyncList call and reused afterwards.
        /// </summary>
        private SyncFolderListWindowController folderListPanel;

        /// <summary>
        /// Written by login after a successful sign-in: true when the sign-in followed account
        /// creation. syncFolderBack reads it to decide which step Previous returns to.
        /// </summary>
        private bool showSyncFolderViewFromAccountCreation;
        /// <summary>
        /// Maps RegionInfo.DisplayName to its region. The popup's item titles are exactly these
        /// keys, so the selected title is turned back into a region in createAccountShowTerms and
        /// createAccountNext.
        /// </summary>
        private IDictionary<string, RegionInfo> countries;

        /// <summary>
        /// Created at the end of WindowDidLoad. Its position drives the enabled state of the
        /// Previous and Next slideshow buttons through slideshowUpdated.
        /// </summary>
        SlideshowController slideshowController;

        #region Outlets

        /// <summary>
        /// The nib loader connects the outlet properties when the window loads, and every method
        /// that reads them runs from WindowDidLoad onward.
        /// </summary>
        [Outlet]
        NSTextField testField { get; set; }

        /// <summary>
        /// First step. Its two buttons act as a radio pair that this class keeps exclusive by hand.
        /// </summary>
        [Outlet]
        NSView introView { get; set; }

        [Outlet]
        NSBox introBoxView { get; set; }
        
        [Outlet]
        NSButton introNoAccountButton { get; set; }
        
        [Outlet]
        NSButton introExistingAccountButton { get; set; }
        
        [Outlet]
        NSButton introNextStepButton { get; set; }

        /// <summary>
        /// Sign-in step. Its two fields feed login, and their Changed events drive
        /// authenticateUpdateUI.
        /// </summary>
        [Outlet]
        NSView authenticationView { get; set; }

        [Outlet]
        NSBox authenticationBoxView { get; set; }
        
        [Outlet]
        NSTextField authenticationEmailField { get; set; }
        
        [Outlet]
        NSTextField authenticationEmailLabel { get; set; }
        
        [Outlet]
        NSSecureTextField authenticationPasswordField { get; set; }
        
        [Outlet]
        NSTextField authenticationPasswordLabel { get; set; }
        
        [Outlet]
        NSButton authenticateForgotPasswordButton { get; set; }
        
        [Outlet]
        NSTextField authenticateErrorLabel { get; set; }
        
        [Outlet]
        NSButton authenticationConnectButton { get; set; }
        
        [Outlet]
        NSButton authenticationBackButton { get; set; }

        /// <summary>
        /// Password recovery step, reached only from the sign-in step.
        /// </summary>
        [Outlet]
        NSView forgotPasswordView { get; set; }

        [Outlet]
        NSBox forgotPasswordBoxView { get; set; }
        
        [Outlet]
        NSTextField forgotPasswordField { get; set; }
        
        [Outlet]
        NSTextField forgotPasswordLabel { get; set; }
        
        [Outlet]
        NSTextField forgotPasswordHelp { get; set; }
        
        [Outlet]
        NSTextField forgotPasswordErrorLabel { get; set; }
        
        [Outlet]
        NSButton forgotPasswordBackButton { get; set; }
        
        [Outlet]
        NSButton forgotPasswordSendButton { get; set; }

        /// <summary>
        /// Account creation step. Its fields, the country popup and the terms checkbox all feed
        /// createAccountNext.
        /// </summary>
        [Outlet]
        NSView createAccountView { get; set; }

        [Outlet]
        NSBox createAccountBoxView { get; set; }
        
        [Outlet]
        NSTextField createAccountLastNameField { get; set; }
        
        [Outlet]
        NSTextField createAccountLastNameLabel { get; set; }
        
        [Outlet]
        NSTextField createAccountFirstNameField { get; set; }
        
        [Outlet]
        NSTextField createAccountFirstNameLabel { get; set; }
        
        [Outlet]
        NSTextField createAccountEmailField { get; set; }
        
        [Outlet]
        NSTextField createAccountEmailLabel { get; set; }
        
        [Outlet]
        NSSecureTextField createAccountPasswordField { get; set; }
        
        [Outlet]
        NSTextField createAccountPasswordLabel { get; set; }
        
        [Outlet]
        NSPopUpButton createAccountCountryButton { get; set; }
        
        [Outlet]
        NSTextField createAccountCountryLabel { get; set; }
        
        [Outlet]
        NSButton createAccountHubicTermsCheck { get; set; }
        
        [Outlet]
        NSButton createAccountHubicTermsButton { get; set; }
        
        [Outlet]
        NSTextField createAccountHubicTermsTitle { get; set; }
        
        /// <summary>
        /// Shown as a sheet over the main window by createAccountShowTerms, and dismissed by the
        /// Close or Accept actions.
        /// </summary>
        [Outlet]
        NSPanel createAccountHubicTermsPanel { get; set; }
        
        [Outlet]
        NSTextView createAccountHubicTermsContent { get; set; }
        
        [Outlet]
        NSButton createAccountHubicTermsCloseButton { get; set; }
        
        [Outlet]
        NSButton createAccountHubicTermsAcceptButton { get; set; }
        
        [Outlet]
        NSButton createAccountBackButton { get; set; }
        
        [Outlet]
        NSButton createAccountNextButton { get; set; }

        /// <summary>
        /// Shown after login succeeds for a newly created account, before the sync folder step.
        /// </summary>
        [Outlet]
        NSView createdAccountView { get; set; }

        [Outlet]
        NSBox createdAccountBoxView { get; set; }
        
        [Outlet]
        NSTextField createdAccountWelcomeLabel { get; set; }
        
        [Outlet]
        NSTextField createdAccountFreeSpaceLabel { get; set; }
        
        [Outlet]
        NSTextField createdAccountMoreSpaceLabel { get; set; }
        
        [Outlet]
        NSTextField createdAccountMoreSpaceLink { get; set; }
        
        [Outlet]
        NSButton createdAccountNextButton { get; set; }

        /// <summary>
        /// Sync folder step, reached after sign-in, after the created-account step, or through
        /// showLocalDirectoryView.
        /// </summary>
        [Outlet]
        NSView syncFolderView { get; set; }

        [Outlet]
        NSBox syncFolderBoxView { get; set; }
        
        [Outlet]
        NSButton syncFolderClassicConfigurationButton { get; set; }
        
        [Outlet]
        NSTextField syncFolderClassicConfigurationLabel { get; set; }
        
        [Outlet]
        NSButton syncFolderAdvancedConfigurationButton { get; set; }
        
        [Outlet]
        NSTextField syncFolderAdvancedConfigurationLabel { get; set; }
        
        /// <summary>
        /// Visible only while the advanced configuration button is on; syncFolderUpdateUI toggles
        /// it.
        /// </summary>
        [Outlet]
        NSView syncFolderAdvancedView { get; set; }
        
        /// <summary>
        /// Holds the folder path that syncFolderNext saves. It starts with the model's default
        /// folder and can be replaced through the directory chooser.
        /// </summary>
        [Outlet]
        NSTextField syncFolderField { get; set; }
        
        [Outlet]
        NSTextField syncFolderLabel { get; set; }
        
        [Outlet]
        NSButton syncFolderButton { get; set; }
        
        [Outlet]
        NSTextField syncFolderListLabel { get; set; }
        
        [Outlet]
        NSButton syncFolderListButton { get; set; }
        
        [Outlet]
        NSButton syncFolderBackButton { get; set; }
        
        [Outlet]
        NSButton syncFolderNextButton { get; set; }

        /// <summary>
        /// Final step. Its scroll view is handed to the slideshow controller.
        /// </summary>
        [Outlet]
        NSView SlideshowView { get; set; }

        [Outlet]
        NSScrollView slideshowScrollView { get; set; }
        
        [Outlet]
        NSButton slideshowPreviousButton { get; set; }
        
        [Outlet]
        NSButton slideshowNextButton { get; set; }
        
        [Outlet]
        NSButton slideshowCloseButton { get; set; }

        
        #endregion

        /// <summary>
        /// Disposes every outlet wrapper and sets the property to null. The null checks make a
        /// second call harmless.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (testField != null) { testField.Dispose (); testField = null; }
            if (introView != null) { introView.Dispose (); introView = null; }
            if (introBoxView != null) { introBoxView.Dispose (); introBoxView = null; }
            if (introNoAccountButton != null) { introNoAccountButton.Dispose (); introNoAccountButton = null; }
            if (introExistingAccountButton != null) { introExistingAccountButton.Dispose (); introExistingAccountButton = null; }
            if (introNextStepButton != null) { introNextStepButton.Dispose (); introNextStepButton = null; }
            if (authenticationView != null) { authenticationView.Dispose (); authenticationView = null; }
            if (authenticationBoxView != null) { authenticationBoxView.Dispose (); authenticationBoxView = null; }
            if (authenticationEmailField != null) { authenticationEmailField.Dispose (); authenticationEmailField = null; }
            if (authenticationEmailLabel != null) { authenticationEmailLabel.Dispose (); authenticationEmailLabel = null; }
            if (authenticationPasswordField != null) { authenticationPasswordField.Dispose (); authenticationPasswordField = null; }
            if (authenticationPasswordLabel != null) { authenticationPasswordLabel.Dispose (); authenticationPasswordLabel = null; }
            if (authenticateForgotPasswordButton != null) { authenticateForgotPasswordButton.Dispose (); authenticateForgotPasswordButton = null; }
            if (authenticateErrorLabel != null) { authenticateErrorLabel.Dispose (); authenticateErrorLabel = null; }
            if (authenticationConnectButton != null) { authenticationConnectButton.Dispose (); authenticationConnectButton = null; }
            if (authenticationBackButton != null) { authenticationBackButton.Dispose (); authenticationBackButton = null; }
            if (forgotPasswordView != null) { forgotPasswordView.Dispose (); forgotPasswordView = null; }
            if (forgotPasswordBoxView != null) { forgotPasswordBoxView.Dispose (); forgotPasswordBoxView = null; }
            if (forgotPasswordField != null) { forgotPasswordField.Dispose (); forgotPasswordField = null; }
            if (forgotPasswordLabel != null) { forgotPasswordLabel.Dispose (); forgotPasswordLabel = null; }
            if (forgotPasswordHelp != null) { forgotPasswordHelp.Dispose (); forgotPasswordHelp = null; }
            if (forgotPasswordErrorLabel != null) { forgotPasswordErrorLabel.Dispose (); forgotPasswordErrorLabel = null; }
            if (forgotPasswordBackButton != null) { forgotPasswordBackButton.Dispose (); forgotPasswordBackButton = null; }
            if (forgotPasswordSendButton != null) { forgotPasswordSendButton.Dispose (); forgotPasswordSendButton = null; }
            if (createAccountView != null) { createAccountView.Dispose (); createAccountView = null; }
            if (createAccountBoxView != null) { createAccountBoxView.Dispose (); createAccountBoxView = null; }
            if (createAccountLastNameField != null) { createAccountLastNameField.Dispose (); createAccountLastNameField = null; }
            if (createAccountLastNameLabel != null) { createAccountLastNameLabel.Dispose (); createAccountLastNameLabel = null; }
            if (createAccountFirstNameField != null) { createAccountFirstNameField.Dispose (); createAccountFirstNameField = null; }
            if (createAccountFirstNameLabel != null) { createAccountFirstNameLabel.Dispose (); createAccountFirstNameLabel = null; }
            if (createAccountEmailField != null) { createAccountEmailField.Dispose (); createAccountEmailField = null; }
            if (createAccountEmailLabel != null) { createAccountEmailLabel.Dispose (); createAccountEmailLabel = null; }
            if (createAccountPasswordField != null) { createAccountPasswordField.Dispose (); createAccountPasswordField = null; }
            if (createAccountPasswordLabel != null) { createAccountPasswordLabel.Dispose (); createAccountPasswordLabel = null; }
            if (createAccountCountryButton != null) { createAccountCountryButton.Dispose (); createAccountCountryButton = null; }
            if (createAccountCountryLabel != null) { createAccountCountryLabel.Dispose (); createAccountCountryLabel = null; }
            if (createAccountHubicTermsCheck != null) { createAccountHubicTermsCheck.Dispose (); createAccountHubicTermsCheck = null; }
            if (createAccountHubicTermsButton != null) { createAccountHubicTermsButton.Dispose (); createAccountHubicTermsButton = null; }
            if (createAccountHubicTermsTitle != null) { createAccountHubicTermsTitle.Dispose (); createAccountHubicTermsTitle = null; }
            if (createAccountHubicTermsPanel != null) { createAccountHubicTermsPanel.Dispose (); createAccountHubicTermsPanel = null; }
            if (createAccountHubicTermsContent != null) { createAccountHubicTermsContent.Dispose (); createAccountHubicTermsContent = null; }
            if (createAccountHubicTermsCloseButton != null) { createAccountHubicTermsCloseButton.Dispose (); createAccountHubicTermsCloseButton = null; }
            if (createAccountHubicTermsAcceptButton != null) { createAccountHubicTermsAcceptButton.Dispose (); createAccountHubicTermsAcceptButton = null; }
            if (createAccountBackButton != null) { createAccountBackButton.Dispose (); createAccountBackButton = null; }
            if (createAccountNextButton != null) { createAccountNextButton.Dispose (); createAccountNextButton = null; }
            if (createdAccountView != null) { createdAccountView.Dispose (); createdAccountView = null; }
            if (createdAccountBoxView != null) { createdAccountBoxView.Dispose (); createdAccountBoxView = null; }
            if (createdAccountWelcomeLabel != null) { createdAccountWelcomeLabel.Dispose (); createdAccountWelcomeLabel = null; }
            if (createdAccountFreeSpaceLabel != null) { createdAccountFreeSpaceLabel.Dispose (); createdAccountFreeSpaceLabel = null; }
            if (createdAccountMoreSpaceLabel != null) { createdAccountMoreSpaceLabel.Dispose (); createdAccountMoreSpaceLabel = null; }
            if (createdAccountMoreSpaceLink != null) { createdAccountMoreSpaceLink.Dispose (); createdAccountMoreSpaceLink = null; }
            if (createdAccountNextButton != null) { createdAccountNextButton.Dispose (); createdAccountNextButton = null; }
            if (syncFolderView != null) { syncFolderView.Dispose (); syncFolderView = null; }
            if (syncFolderBoxView != null) { syncFolderBoxView.Dispose (); syncFolderBoxView = null; }
            if (syncFolderClassicConfigurationButton != null) { syncFolderClassicConfigurationButton.Dispose (); syncFolderClassicConfigurationButton = null; }
            if (syncFolderClassicConfigurationLabel != null) { syncFolderClassicConfigurationLabel.Dispose (); syncFolderClassicConfigurationLabel = null; }
            if (syncFolderAdvancedConfigurationButton != null) { syncFolderAdvancedConfigurationButton.Dispose (); syncFolderAdvancedConfigurationButton = null; }
            if (syncFolderAdvancedConfigurationLabel != null) { syncFolderAdvancedConfigurationLabel.Dispose (); syncFolderAdvancedConfigurationLabel = null; }
            if (syncFolderAdvancedView != null) { syncFolderAdvancedView.Dispose (); syncFolderAdvancedView = null; }
            if (syncFolderField != null) { syncFolderField.Dispose (); syncFolderField = null; }
            if (syncFolderLabel != null) { syncFolderLabel.Dispose (); syncFolderLabel = null; }
            if (syncFolderButton != null) { syncFolderButton.Dispose (); syncFolderButton = null; }
            if (syncFolderListLabel != null) { syncFolderListLabel.Dispose (); syncFolderListLabel = null; }
            if (syncFolderListButton != null) { syncFolderListButton.Dispose (); syncFolderListButton = null; }
            if (syncFolderBackButton != null) { syncFolderBackButton.Dispose (); syncFolderBackButton = null; }
            if (syncFolderNextButton != null) { syncFolderNextButton.Dispose (); syncFolderNextButton = null; }
            if (SlideshowView != null) { SlideshowView.Dispose (); SlideshowView = null; }
            if (slideshowScrollView != null) { slideshowScrollView.Dispose (); slideshowScrollView = null; }
            if (slideshowPreviousButton != null) { slideshowPreviousButton.Dispose (); slideshowPreviousButton = null; }
            if (slideshowNextButton != null) { slideshowNextButton.Dispose (); slideshowNextButton = null; }
            if (slideshowCloseButton != null) { slideshowCloseButton.Dispose (); slideshowCloseButton = null; }
        }

        void Initialize ()
        {
            // Reading Window loads the nib and runs WindowDidLoad before the delegate exists, so it
            // is attached here once built.
            windowDelegate = new MainWindowDelegate (Window);
            Window.Delegate = windowDelegate;
            
            // A single alert instance, reused for every error and information sheet.
            alert = new NSAlert ();

            chooseDirectoryPanel = NSOpenPanel.OpenPanel;
            // The options are set through key-value coding with boxed booleans: directories
            // allowed, files not allowed, one selection only, new folders allowed.
            // chooseSyncFolder relies on the single selection when it accepts exactly one URL.
            NSNumber trueNumber = new NSNumber (true);
            NSNumber falseNumber = new NSNumber (false);
            chooseDirectoryPanel.SetValueForKey (trueNumber, new NSString ("CanChooseDirectories"));
            chooseDirectoryPanel.SetValueForKey (falseNumber, new NSString ("CanChooseFiles"));
            chooseDirectoryPanel.SetValueForKey (falseNumber, new NSString ("AllowsMultipleSelection"));
            chooseDirectoryPanel.SetValueForKey (trueNumber, new NSString ("CanCreateDirectories"));
        }

        /// <summary>
        /// Runs after the nib has loaded. It localizes every title and label, fills the country
        /// popup, wires the change handlers, resets the wizard to the intro step, and creates the
        /// slideshow controller. The countries map must be built before resetViews, because
        /// resetViews looks up the current region in it.
        /// </summary>
        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();

            // Init Window Delegate
            Window.Delegate = windowDelegate;

            // Init Views from translations
            Window.SetValueForKey ((NSString)Translations.APP_NAME, new NSString ("Title"));

            // ToDictionary throws ArgumentException if two regions share a display name. The
            // display name is the only key kept.
            countries = Model.Instance.AvailableCountries.ToDictionary (ri => ri.DisplayName);
            // Clears the items the nib defined, so the popup lists only the model's countries.
            createAccountCountryButton.RemoveAllItems ();
            // Sorted with the current culture's rules, so accented or non-Latin names fall where
            // the user's language expects. Only the names go into the popup.
            createAccountCountryButton.AddItems (countries.Keys.OrderBy (s => s, StringComparer.CurrentCulture).ToArray ());
            
            // Step 1
            introBoxView.SetValueForKey ((NSString)Translations.ACCOUNT, new NSString ("Title"));
            introNoAccountButton.SetValueForKey ((NSString)Translations.I_DONT_HAVE_ACCOUNT, new NSString ("Title"));
            introExistingAccountButton.SetValueForKey ((NSString)Translations.I_ALREADY_HAVE_ACCOUNT, new NSString ("Title"));
            introNextStepButton.SetValueForKey ((NSString)Translations.BTN_NEXT, new NSString ("Title"));

            // AuthenticationView
            authenticationBoxView.SetValueForKey ((NSString)Translations.ACCOUNT, new NSString ("Title"));
            // Labels beside the fields take StringValue, while buttons take Title.
            authenticationEmailLabel.SetValueForKey ((NSString)Translations.EMAIL_ADDRESS, new NSString ("StringValue"));
            authenticationPasswordLabel.SetValueForKey ((NSString)Translations.PASSWORD, new NSString ("StringValue"));
            authenticateForgotPasswordButton.SetValueForKey ((NSString)Translations.FORGOT_PASSWORD, new NSString ("Title"));
            authenticationConnectButton.SetValueForKey ((NSString)Translations.ACTION_CONNECT, new NSString ("Title"));
            authenticationBackButton.SetValueForKey ((NSString)Translations.BTN_PREVIOUS, new NSString ("Title"));

            // ForgotPasswordView
            forgotPasswordBoxView.SetValueForKey ((NSString)Translations.ACCOUNT, new NSString ("Title"));
            forgotPasswordLabel.SetValueForKey ((NSString)Translations.EMAIL_ADDRESS, new NSString ("StringValue"));
            forgotPasswordHelp.SetValueForKey ((NSString)Translations.RECOVER_EMAIL, new NSString ("StringValue"));
            forgotPasswordBackButton.SetValueForKey ((NSString)Translations.BTN_PREVIOUS, new NSString ("Title"));
            forgotPasswordSendButton.SetValueForKey ((NSString)Translations.BTN_SEND, new NSString ("Title"));

            // CreateAccountView
            createAccountBoxView.SetValueForKey ((NSString)Translations.ACCOUNT, new NSString ("Title"));
            createAccountLastNameLabel.SetValueForKey ((NSString)Translations.LAST_NAME, new NSString ("StringValue"));
            createAccountFirstNameLabel.SetValueForKey ((NSString)Translations.FIRST_NAME, new NSString ("StringValue"));
            createAccountEmailLabel.SetValueForKey ((NSString)Translations.EMAIL_ADDRESS, new NSString ("StringValue"));
            createAccountPasswordLabel.SetValueForKey ((NSString)Translations.PASSWORD, new NSString ("StringValue"));
            createAccountCountryLabel.SetValueForKey ((NSString)Translations.COUNTRY, new NSString ("StringValue"));
            createAccountHubicTermsButton.SetValueForKey ((NSString)Translations.EULA_ACCEPT, new NSString ("Title"));
            createAccountHubicTermsTitle.SetValueForKey ((NSString)Translations.EULA_WINDOW_TITLE, new NSString ("StringValue"));
            createAccountHubicTermsCloseButton.SetValueForKey ((NSString)Translations.BTN_CLOSE, new NSString ("Title"));
            createAccountHubicTermsAcceptButton.SetValueForKey ((NSString)Translations.BTN_ACCEPT, new NSString ("Title"));
            createAccountBackButton.SetValueForKey ((NSString)Translations.BTN_PREVIOUS, new NSString ("Title"));
            createAccountNextButton.SetValueForKey ((NSString)Translations.BTN_NEXT, new NSString ("Title"));

            // CreatedAccountView
            createdAccountBoxView.SetValueForKey ((NSString)Translations.ACCOUNT, new NSString ("Title"));
            createdAccountWelcomeLabel.SetValueForKey ((NSString)Translations.WELCOME_SINGLE, new NSString ("StringValue"));
            createdAccountFreeSpaceLabel.SetValueForKey ((NSString)Translations.WELCOME_MESSAGE_1, new NSString ("StringValue"));
            createdAccountMoreSpaceLabel.SetValueForKey ((NSString)Translations.WELCOME_MESSAGE_2, new NSString ("StringValue"));
            createdAccountNextButton.SetValueForKey ((NSString)Translations.BTN_NEXT, new NSString ("Title"));
            SystemSettings.setHyperlinkInTextfield ("cloudstore.example", "http://www.cloudstore.example", createdAccountMoreSpaceLink);

            // SyncFolderView
            syncFolderBoxView.SetValueForKey ((NSString)Translations.CONFIGURATION, new NSString ("Title"));
            syncFolderClassicConfigurationButton.SetValueForKey ((NSString)Translations.INSTALL_TYPE_CLASSIC, new NSString ("Title"));
            syncFolderClassicConfigurationLabel.SetValueForKey ((NSString)Translations.INSTALL_TYPE_CLASSIC_DESC, new NSString ("StringValue"));
            syncFolderAdvancedConfigurationButton.SetValueForKey ((NSString)Translations.INSTALL_TYPE_ADVANCED, new NSString ("Title"));
            syncFolderAdvancedConfigurationLabel.SetValueForKey ((NSString)Translations.INSTALL_TYPE_ADVANCED_DESC, new NSString ("StringValue"));
            syncFolderLabel.SetValueForKey ((NSString)Translations.HUBIC_FOLDER_PATH, new NSString ("StringValue"));
            syncFolderButton.SetValueForKey ((NSString)Translations.CHANGE, new NSString ("Title"));
            syncFolderListLabel.SetValueForKey ((NSString)Translations.SELECTIVE_SYNC, new NSString ("StringValue"));
            syncFolderListButton.SetValueForKey ((NSString)Translations.BTN_CHOOSE, new NSString ("Title"));
            syncFolderBackButton.SetValueForKey ((NSString)Translations.BTN_PREVIOUS, new NSString ("Title"));
            syncFolderNextButton.SetValueForKey ((NSString)Translations.BTN_NEXT, new NSString ("Title"));
            //Set the recommended sync folder location as location by default
            syncFolderSetToDefaultSyncFolder ();

            // SlideshowView
            slideshowPreviousButton.SetValueForKey ((NSString)Translations.BTN_PREVIOUS, new NSString ("Title"));
            slideshowNextButton.SetValueForKey ((NSString)Translations.BTN_NEXT, new NSString ("Title"));
            slideshowCloseButton.SetValueForKey ((NSString)Translations.BTN_CLOSE, new NSString ("Title"));

            // Init Views controllers events
            Window.WillClose += delegate (object sender, EventArgs e) {
                // On close, the handler decides whether to drop the session. An empty LocalPath on
                // the default synchronized directory means the wizard never reached
                // syncFolderNext. Any exception from the lookup is treated the same way. In both
                // cases Disconnect runs; otherwise the connection is left alone.
                bool cleanDefaultLocation;
                try
                {
                    cleanDefaultLocation = Model.Instance.PathController.GetSynchronizedDirByName("default").LocalPath.Length == 0;
                }
                catch (Exception)
                {
                    cleanDefaultLocation = true;
                }

                if (cleanDefaultLocation)
                {
                    // Disconnect runs on a new thread so the closing window is not held up. The
                    // thread creates its own NSAutoreleasePool for Objective-C objects made off
                    // the main thread, and Disconnect errors are discarded.
                    Thread t = new Thread(() => {
                        using (NSAutoreleasePool p = new NSAutoreleasePool()) {
                            try {
                                Model.Instance.Disconnect();
                            } catch (Exception) {}
                        }
                    });
                    t.Start();
                }
            };
            // Each keystroke re-runs the matching enabling rule. The radio buttons and the terms
            // checkbox update through their action methods instead.
            authenticationEmailField.Changed += delegate(object sender, EventArgs e) {
                authenticateUpdateUI();
            };
            authenticationPasswordField.Changed += delegate(object sender, EventArgs e) {
                authenticateUpdateUI();
            };
            forgotPasswordField.Changed += delegate(object sender, EventArgs e) {
                forgotPasswordUpdateUI();
            };
            createAccountFirstNameField.Changed += delegate(object sender, EventArgs e) {
                createAccountUpdateUI();
            };
            createAccountLastNameField.Changed += delegate(object sender, EventArgs e) {
                createAccountUpdateUI();
            };
            createAccountEmailField.Changed += delegate(object sender, EventArgs e) {
                createAccountUpdateUI();
            };
            createAccountPasswordField.Changed += delegate(object sender, EventArgs e) {
                createAccountUpdateUI();
            };
            syncFolderField.Changed += delegate(object sender, EventArgs e) {
                syncFolderUpdateUI();
            };

            // Reset all the views to intro step
            resetViews();

            // Initialize the slideshow controller
            slideshowController = new SlideshowController();
            slideshowController.scrollView = slideshowScrollView;
            slideshowController.windowController = this;
            slideshowController.initialize();
        }

        /// <summary>
        /// Releases the three objects this class created, regardless of the disposing flag, and
        /// only then calls the base Dispose.
        /// </summary>
        protected override void Dispose (bool disposing) {
            // Deleting MacOSX widgets objects
            windowDelegate.Dispose ();
            alert.Dispose ();
            slideshowController.Dispose();
            // Calling the base class at the end garanties that our stuff is released first
            // If we call the base at first then it will dispose the NSWindow object first.
            base.Dispose (disposing);
        }

        /// <summary>
        /// Shows the shared alert as a warning sheet on the main window. BeginSheet returns without
        /// waiting for the user.
        /// </summary>
        private void showError (string message) {
            alert.AlertStyle = NSAlertStyle.Warning;
            alert.MessageText = message;
            alert.BeginSheet (Window);
        }

        /// <summary>
        /// Same sheet as showError but with informational style, used for success messages.
        /// </summary>
        private void showMessage (string message) {
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.MessageText = message;
            alert.BeginSheet (Window);
        }

        // Called by buttons modifications
        private void introUpdateUI () {
            // Next is enabled as soon as either choice is on. resetViews turns the
            // existing-account choice on, so Next starts enabled.
            introNextStepButton.Enabled = introExistingAccountButton.State == NSCellStateValue.On ||
                                          introNoAccountButton.State == NSCellStateValue.On;
        }

        private void authenticateUpdateUI () {
            // Only checks that both fields are non-empty. The email format is not checked on this
            // step.
            authenticationConnectButton.Enabled = authenticationEmailField.StringValue.Length > 0 && authenticationPasswordField.StringValue.Length > 0;
        }

        private void forgotPasswordUpdateUI () {
            string emailStr = forgotPasswordField.StringValue;
            // The length check short-circuits, so an empty string never reaches IsValidEmail. For
            // example, "a@b" is sent to the validator, but "" disables the button straight away.
            forgotPasswordSendButton.Enabled = emailStr.Length > 0 && new RegexUtilities().IsValidEmail(emailStr);
        }

        private void createAccountUpdateUI () {
            // Requires all four fields non-empty, a valid email and the terms checkbox on. A first
            // name of "  " passes here (length 2), but createAccountNext then rejects it silently.
            createAccountNextButton.Enabled = createAccountFirstNameField.StringValue.Length > 0 &&
                                              createAccountLastNameField.StringValue.Length > 0 &&
                                              createAccountEmailField.StringValue.Length > 0 &&
                                              new RegexUtilities().IsValidEmail(createAccountEmailField.StringValue) &&
                                              createAccountPasswordField.StringValue.Length > 0 &&
                                              createAccountHubicTermsCheck.State == NSCellStateValue.On;
        }

        private void syncFolderUpdateUI () {
            // The advanced panel is hidden whenever the advanced button is off. Next stays enabled
            // in classic mode even with an empty path. In advanced mode it needs a non-empty path,
            // so an empty field disables it.
            syncFolderAdvancedView.Hidden = (syncFolderAdvancedConfigurationButton.State == NSCellStateValue.Off);
            syncFolderNextButton.Enabled = syncFolderClassicConfigurationButton.State == NSCellStateValue.On || syncFolderField.StringValue.Length > 0;
        }

        /* Set the recommended path as location suggested to the user */
        private void syncFolderSetToDefaultSyncFolder()
        {
            // Fills the path field with the model's suggested folder. It is called when the window
            // loads and again after syncFolderNext finishes.
            string syncFolderLocation = Model.Instance.DefaultSynchronizationFolder;
            syncFolderField.SetValueForKey ((NSString)syncFolderLocation, new NSString ("StringValue"));
        }

        private void removeSubviews () {
            // Detaches all seven step views. Every step change calls this and then adds a single
            // view, so only one step is ever in the content view.
            introView.RemoveFromSuperview ();
            authenticationView.RemoveFromSuperview ();
            forgotPasswordView.RemoveFromSuperview ();
            createAccountView.RemoveFromSuperview ();
            createdAccountView.RemoveFromSuperview ();
            syncFolderView.RemoveFromSuperview ();
            SlideshowView.RemoveFromSuperview ();
        }

        private void login (string email, string password, bool fromAccountCreationProcess) {
            // Signs in on a background thread, since Model.Instance.Login blocks. Controls from
            // both the sign-in and account-creation steps are disabled, because either step can
            // lead here.
            Thread t = new Thread(() => {
                using (NSAutoreleasePool p = new NSAutoreleasePool()) {
                    // Reports failures that the model raises through LoginEvent. Only the Failed
                    // state is handled, and the message is moved to the main thread before showing
                    // the alert.
                    EventHandler<LoginEventArgs> handleResult = delegate (object s, LoginEventArgs e) {
                        if (e.Logged == LoginEventArgs.eLoginState.Failed) {
                            InvokeOnMainThread (delegate () {
                                showError (string.Format (Translations.CONNECTION_ERROR_MSG, e.Message));
                            });
                        }
                    };

                    try {
                        // The handler stays subscribed only for this attempt. The finally block
                        // removes it, so repeated attempts do not stack handlers.
                        Model.Instance.LoginEvent += handleResult;

                        InvokeOnMainThread (delegate () {
                            authenticationEmailField.Enabled = false;
                            authenticationPasswordField.Enabled = false;
                            authenticateForgotPasswordButton.Enabled = false;
                            authenticationBackButton.Enabled = false;
                            authenticationConnectButton.Enabled = false;
                            createAccountEmailField.Enabled = false;
                            createAccountFirstNameField.Enabled = false;
                            createAccountLastNameField.Enabled = false;
                            createAccountPasswordField.Enabled = false;
                            createAccountCountryButton.Enabled = false;
                            createAccountHubicTermsCheck.Enabled = false;
                            createAccountHubicTermsButton.Enabled = false;
                            createAccountBackButton.Enabled = false;
                            createAccountNextButton.Enabled = false;
                        });

                        Identifiers creds = new Identifiers(email, password);
                        // Marks the login as new before calling Login. syncFolderNext later calls
                        // FinishNewLogin to complete it.
                        Model.Instance.NewLogin = true;
                        // When Login returns true, the wizard moves on. When it returns false, the
                        // view does not change, and any feedback comes only from LoginEvent.
                        if (Model.Instance.Login(creds)) {
                            InvokeOnMainThread (delegate (){
                                removeSubviews ();
                                // Records which flow led here, so syncFolderBack can later return
                                // to the matching step.
                                showSyncFolderViewFromAccountCreation = fromAccountCreationProcess;
                                if (showSyncFolderViewFromAccountCreation) {
                                    Window.ContentView.AddSubview (createdAccountView);
                                } else {
                                    Window.ContentView.AddSubview (syncFolderView);
                                }
                            });
                        }
                    } catch (Exception) {
                        // An exception thrown by Login shows a generic connection error rather
                        // than the exception's own message.
                        InvokeOnMainThread (delegate () {
                            showError (Translations.CONNECTION_ERROR);
                        });
                    } finally {
                        // Re-enables every control disabled above, whether the attempt succeeded,
                        // failed or threw.
                        InvokeOnMainThread (delegate () {
                            authenticationEmailField.Enabled = true;
                            authenticationPasswordField.Enabled = true;
                            authenticateForgotPasswordButton.Enabled = true;
                            authenticationBackButton.Enabled = true;
                            authenticationConnectButton.Enabled = true;
                            createAccountEmailField.Enabled = true;
                            createAccountFirstNameField.Enabled = true;
                            createAccountLastNameField.Enabled = true;
                            createAccountPasswordField.Enabled = true;
                            createAccountCountryButton.Enabled = true;
                            createAccountHubicTermsCheck.Enabled = true;
                            createAccountHubicTermsButton.Enabled = true;
                            createAccountBackButton.Enabled = true;
                            createAccountNextButton.Enabled = true;
                        });
                        Model.Instance.LoginEvent -= handleResult;
                    }
                }
            });
            t.Start ();
        }
        
        // Reset the views
        public void resetViews() {
            try
            {
                // Both choices are cleared first, and the existing-account choice is turned back
                // on after the intro view is shown.
                introExistingAccountButton.State = NSCellStateValue.Off;
                introNoAccountButton.State = NSCellStateValue.Off;

                authenticationEmailField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                authenticationPasswordField.SetValueForKey ((NSString)"", new NSString ("StringValue"));

                forgotPasswordField.SetValueForKey ((NSString)"", new NSString ("StringValue"));

                createAccountEmailField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountFirstNameField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountLastNameField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountPasswordField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                // The popup is preset to the user's own region by display name when that region is
                // one of the countries, since that name is also the key later looked up in countries.
                if (countries.ContainsKey (RegionInfo.CurrentRegion.DisplayName)) {
                    createAccountCountryButton.SetTitle (RegionInfo.CurrentRegion.DisplayName);
                }
                createAccountHubicTermsCheck.State = NSCellStateValue.Off;

                // Classic configuration is the default, which hides the advanced panel once
                // syncFolderUpdateUI runs.
                syncFolderClassicConfigurationButton.State = NSCellStateValue.On;
                syncFolderAdvancedConfigurationButton.State = NSCellStateValue.Off;

                // Updates buttons
                authenticateUpdateUI();
                forgotPasswordUpdateUI();
                createAccountUpdateUI();
                syncFolderUpdateUI();
            }
            catch (Exception) { }

            try
            {
                removeSubviews ();
                Window.ContentView.AddSubview (introView);
                // Sign-in is preselected, so pressing Next without a choice leads to the
                // authentication step.
                introExistingAccountButton.State = NSCellStateValue.On;
                introUpdateUI ();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Jumps straight to the sync folder step. It changes neither the path field nor
        /// showSyncFolderViewFromAccountCreation, so Previous behaves according to the last login.
        /// </summary>
        public void showLocalDirectoryView() {
            removeSubviews();
            Window.ContentView.AddSubview(syncFolderView);
        }

        public void slideshowUpdated() {
            // Mirrors the controller's position into the button states, for example disabling
            // Previous on the first image.
            slideshowPreviousButton.Enabled = slideshowController.hasPreviousImage();
            slideshowNextButton.Enabled = slideshowController.hasNextImage();
        }
        
        #region Actions

        /* Step 1:  Choose if the user has an account or not */
        [Action("introNoAccountSelected:")]
        private void introNoAccountSelected (NSButton sender) {
            // The two intro buttons are kept mutually exclusive by hand, each clearing the other
            // when selected.
            introExistingAccountButton.State = NSCellStateValue.Off;
            introUpdateUI ();
        }

        [Action("introExistingAccountSelected:")]
        private void introExistingAccountSelected (NSButton sender) {
            // Mirror of introNoAccountSelected, keeping the two intro choices exclusive.
            introNoAccountButton.State = NSCellStateValue.Off;
			introUpdateUI ();
        }
        
        [Action("introNextStep:")]
        private void introNextStep (NSButton sender) {
            // The form of the chosen step is cleared each time it is entered, so going Back and
            // then Next again starts empty. The country popup keeps its selection.
            if (introNoAccountButton.State == NSCellStateValue.On) {
                createAccountEmailField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountFirstNameField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountLastNameField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountPasswordField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                createAccountHubicTermsCheck.State = NSCellStateValue.Off;
                createAccountUpdateUI();
                removeSubviews ();
                Window.ContentView.AddSubview (createAccountView);
            } else {
                // Any other state leads to sign-in. Next is disabled when neither choice is on, so
                // in practice this means the existing-account choice.
                authenticationEmailField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                authenticationPasswordField.SetValueForKey ((NSString)"", new NSString ("StringValue"));
                authenticateUpdateUI ();
                removeSubviews ();
                Window.ContentView.AddSubview (authenticationView);
            }
        }
        
        /* Step 1bis: Authentication */
        [Action("authenticateConnect:")]
        private void authenticateConnect (NSObject sender) {
            string emailStr = authenticationEmailField.StringValue;
            string passwordStr = authenticationPasswordField.StringValue;

            // These checks repeat authenticateUpdateUI's rule and move focus to the empty field.
            // An empty email reports INVALID_EMAIL, and an empty password reports BAD_IDENTIFIERS.
            if (emailStr.Length == 0) {
                showError (Translations.INVALID_EMAIL);
                authenticationEmailField.BecomeFirstResponder ();
                return;
            }
            if (passwordStr.Length == 0) {
                showError (Translations.BAD_IDENTIFIERS);
                authenticationPasswordField.BecomeFirstResponder ();
                return;
            }

            // Passes false, so a successful sign-in skips the created-account view and goes
            // straight to the sync folder step.
            login(emailStr, passwordStr, false);
        }

        [Action("authenticateBack:")]
        private void authenticateBack (NSButton sender) {
            // Returns to the intro step with the previous choice still selected.
            removeSubviews ();
            Window.ContentView.AddSubview (introView);
        }
        
        [Action("authenticateForgotPassword:")]
        private void authenticateForgotPassword (NSButton sender) {
            // Carries the sign-in email over only if it is valid. For example, "user@" becomes an
            // empty field. The error label is cleared and Send's state is recomputed for the
            // prefilled value.
            string emailStr = authenticationEmailField.StringValue;
            if (!new RegexUtilities().IsValidEmail(emailStr)) {
                emailStr = String.Empty;
            }
            forgotPasswordField.SetValueForKey ((NSString)emailStr, new NSString ("StringValue"));
            forgotPasswordErrorLabel.SetValueForKey ((NSString)"", new NSString ("StringValue"));
            forgotPasswordUpdateUI ();
            removeSubviews ();
            Window.ContentView.AddSubview (forgotPasswordView);
        }
        
        /* Step 2: Forgot Password */
        [Action("forgotPasswordBack:")]
        private void forgotPasswordBack (NSButton sender) {
            // Returns to sign-in without clearing the fields, so the user's typed email is kept.
            removeSubviews ();
            Window.ContentView.AddSubview (authenticationView);
        }
        
        [Action("forgotPasswordSend:")]
        private void forgotPasswordSend (NSButton sender) {
            string emailStr = forgotPasswordField.StringValue;
            // Rejects an empty or badly formed email, moving focus back to the field, before any
            // network call starts.
            if (emailStr.Length == 0 || !new RegexUtilities().IsValidEmail(emailStr)) {
                showError (Translations.INVALID_EMAIL);
                forgotPasswordField.BecomeFirstResponder ();
                return;
            }

            // The field and both buttons stay disabled until the background request finishes,
            // which blocks a second request or leaving the step mid-call.
            forgotPasswordField.Enabled = false;
            forgotPasswordBackButton.Enabled = false;
            forgotPasswordSendButton.Enabled = false;
            
            Thread t = new Thread(() => {
                using (NSAutoreleasePool p = new NSAutoreleasePool()) {
                    try {
                        // Any exception, whatever its cause, is reported as a single send-failure
                        // message. Success shows an informational sheet.
                        Model.Instance.AccountHandler.RecoverPasswordFromEmail(emailStr);
                        InvokeOnMainThread (delegate (){
                            showMessage (Translations.PASSWORD_SEND_SUCCESS);
                        });
                    } catch (Exception) {
                        InvokeOnMainThread (delegate (){
                            showError (Translations.PASSWORD_SEND_FAILURE);
                        });
                    } finally {
                        InvokeOnMainThread (delegate (){
                            forgotPasswordField.Enabled = true;
                            forgotPasswordBackButton.Enabled = true;
                            forgotPasswordSendButton.Enabled = true;
                        });
                    }
                }
            });
            t.Start ();
        }
        
        /* Step 3: Creation of an account */
        [Action("createAccountEULAChanged:")]
        private void createAccountEULAChanged (NSButton sender) {
            // The checkbox is one of the conditions for enabling Next.
            createAccountUpdateUI ();
        }

        [Action("createAccountShowTerms:")]
        private void createAccountShowTerms (NSButton sender) {
            // The sheet first shows a loading text, and Accept stays disabled until the terms
            // arrive.
            NSAttributedString attrString = new NSAttributedString (Translations.LOADING);
            createAccountHubicTermsContent.TextStorage.SetString (attrString);
            createAccountHubicTermsAcceptButton.Enabled = false;

            NSApplication.SharedApplication.BeginSheet (createAccountHubicTermsPanel, Window);

            // The region is looked up on the main thread before the worker starts, from the
            // popup's selected title. A title missing from countries throws KeyNotFoundException
            // here.
            var region = countries[createAccountCountryButton.TitleOfSelectedItem];
            Thread t = new Thread(() => {
                using (NSAutoreleasePool p = new NSAutoreleasePool()) {
                    try {
                        // Each agreement's text is joined with a dashed separator. For example,
                        // two agreements "A" and "B" become "A\n\n ------------ \n\n B". With no
                        // agreements, the result is an empty string and Accept is still enabled.
                        string terms = string.Join("\n\n ------------ \n\n", Model.Instance.AccountHandler.GetHubicAgreements(region).Select(a => a.Text));
                        NSAttributedString termsString = new NSAttributedString (terms);
                        InvokeOnMainThread (delegate (){
                            createAccountHubicTermsContent.TextStorage.SetString (termsString);
                            createAccountHubicTermsAcceptButton.Enabled = true;
                        });
                    } catch (Exception) {
                        // Terms that can't be fetched show the connection error in their place; Accept stays disabled.
                        InvokeOnMainThread (delegate (){
                            createAccountHubicTermsContent.TextStorage.SetString (new NSAttributedString (Translations.CONNECTION_ERROR));
                        });
                    }
                }
            });
            t.Start ();
        }
        
        [Action("createAccountCloseTerms:")]
        private void createAccountCloseTerms (NSButton sender) {
            // EndSheet ends the sheet session, and OrderOut removes the panel from the screen.
            // Closing leaves the checkbox as it was.
            NSApplication.SharedApplication.EndSheet (createAccountHubicTermsPanel);
            createAccountHubicTermsPanel.OrderOut (sender);
        }
        
        [Action("createAccountAcceptTerms:")]
        private void createAccountAcceptTerms (NSButton sender) {
            // Accepting ticks the checkbox for the user and re-checks Next before dismissing the
            // sheet the same way as Close.
            createAccountHubicTermsCheck.State = NSCellStateValue.On;
            createAccountUpdateUI ();

            NSApplication.SharedApplication.EndSheet (createAccountHubicTermsPanel);
            createAccountHubicTermsPanel.OrderOut (sender);
        }
        
        [Action("createAccountBack:")]
        private void createAccountBack (NSButton sender) {
            // Returns to the intro step. The creation form is cleared only when it is entered
            // again through introNextStep.
            removeSubviews ();
            Window.ContentView.AddSubview (introView);
        }
        
        [Action("createAccountNext:")]
        private void createAccountNext (NSButton sender) {
            string firstNameStr = createAccountFirstNameField.StringValue;
            string lastNameStr = createAccountLastNameField.StringValue;
            string emailStr = createAccountEmailField.StringValue;
            string passwordStr = createAccountPasswordField.StringValue;
            string countryStr = createAccountCountryButton.TitleOfSelectedItem;

            // Returns without any message when a name is empty or consists only of spaces and
            // tabs, or when the terms checkbox is off. For example, "\t " has two whitespace
            // characters and length 2, so it is rejected, while "A " passes.
            if (firstNameStr.Length == 0 || firstNameStr.Count(c => c == ' ' || c == '\t') == firstNameStr.Length
                || lastNameStr.Length == 0 || lastNameStr.Count(c => c == ' ' || c == '\t') == lastNameStr.Length
                || createAccountHubicTermsCheck.State != NSCellStateValue.On) {
                return;
            }
            // An invalid email shows an error. The password is not checked here beyond the
            // non-empty rule that enables Next.
            if (!new RegexUtilities().IsValidEmail(emailStr)) {
                showError (Translations.INVALID_EMAIL);
                return;
            }

            // The form is locked while the account is created. The finally block below unlocks it.
            createAccountEmailField.Enabled = false;
            createAccountFirstNameField.Enabled = false;
            createAccountLastNameField.Enabled = false;
            createAccountPasswordField.Enabled = false;
            createAccountCountryButton.Enabled = false;
            createAccountHubicTermsCheck.Enabled = false;
            createAccountHubicTermsButton.Enabled = false;
            createAccountBackButton.Enabled = false;
            createAccountNextButton.Enabled = false;

            Thread t = new Thread(() => {
                using (NSAutoreleasePool p = new NSAutoreleasePool()) {
                    try {
                        // The account uses the region chosen in the popup and the current UI
                        // culture. Once creation succeeds, login is called with true so the
                        // created-account step follows.
                        Model.Instance.AccountHandler.CreateAccount(emailStr, firstNameStr, lastNameStr, passwordStr, countries[countryStr], CultureInfo.CurrentCulture);
                        // login starts its own thread and returns immediately, so this thread's
                        // finally block runs right after the login attempt begins.
                        login(emailStr, passwordStr, true);
                    } catch (Telmeria.WS.WebServiceException wse) {
                        string cause;
                        // Maps the service status to the text shown to the user. An existing user
                        // gets a fixed translated message, invalid parameters show the server's
                        // message, and any other status shows the message followed by the status
                        // in parentheses, such as "message (status)".
                        switch (wse.Status) {
                            case Telmeria.WS.WebserviceStatus.UserAlreadyExist:
                                // User already exist
                                cause = Translations.ACCOUNT_ALREADY_EXISTS;
                                break;
                            case Telmeria.WS.WebserviceStatus.InvalidParam:
                                cause = wse.Message;
                                break;
                            default:
                                cause = string.Format("{0} ({1})", wse.Message, wse.Status);
                                break;
                        }
                        InvokeOnMainThread (delegate () {
                            showError (string.Format (Translations.ACCOUNT_CREATION_ERROR_MSG, cause));
                        });
                    }catch (Exception) {
                        // Any exception other than a web service one gets a generic creation
                        // error.
                        InvokeOnMainThread (delegate () {
                            showError (Translations.ACCOUNT_CREATION_ERROR_BUGREPORTED);
                        });
                    } finally {
                        InvokeOnMainThread (delegate (){
                            createAccountEmailField.Enabled = true;
                            createAccountFirstNameField.Enabled = true;
                            createAccountLastNameField.Enabled = true;
                            createAccountPasswordField.Enabled = true;
                            createAccountCountryButton.Enabled = true;
                            createAccountHubicTermsCheck.Enabled = true;
                            createAccountHubicTermsButton.Enabled = true;
                            createAccountBackButton.Enabled = true;
                            createAccountNextButton.Enabled = true;
                        });
                    }
                }
            });
            t.Start ();
        }

        /* Step 3.5: Account created step */
        [Action("createdAccountNext:")]
        private void createdAccountNext (NSButton sender) {
            // Moves on from the welcome step to the sync folder step.
            removeSubviews ();
            Window.ContentView.AddSubview (syncFolderView);
        }
        
        /* Step 4:  Synchronized folder configuration */
        
        [Action("syncFolderClassicConfiguration:")]
        private void syncFolderClassicConfiguration (NSButton sender) {
            // The classic and advanced buttons are kept exclusive by hand, like the intro pair.
            syncFolderAdvancedConfigurationButton.State = NSCellStateValue.Off;
            syncFolderUpdateUI ();
        }
        
        [Action("syncFolderAdvancedConfiguration:")]
        private void syncFolderAdvancedConfiguration (NSButton sender) {
            syncFolderClassicConfigurationButton.State = NSCellStateValue.Off;
            syncFolderUpdateUI ();
        }
        
        [Action("chooseSyncList:")]
        private void chooseSyncList (NSButton sender) {
            // The folder list window is created on first use. It opens over this window with the
            // current path as its root.
            if (folderListPanel == null)
                folderListPanel = new SyncFolderListWindowController ();

            folderListPanel.open (Window, syncFolderField.StringValue);
        }

        [Action("chooseSyncFolder:")]
        private void chooseSyncFolder (NSButton sender) {
            // Runs as a sheet. The path field changes only on OK with exactly one URL, and that
            // URL's RelativePath is written into it.
            chooseDirectoryPanel.BeginSheet (Window, delegate (int result) {
                if (result == (int)NSPanelButtonType.Ok) {
                    NSUrl[] urls = chooseDirectoryPanel.Urls;

                    if (urls.Count () == 1)
                        syncFolderField.SetValueForKey ((NSString)urls.ElementAt (0).RelativePath, new NSString ("StringValue"));
                }
            });
        }
        
        [Action("syncFolderBack:")]
        private void syncFolderBack (NSButton sender) {
            // Previous goes to the account creation form after the account-creation flow, and to
            // sign-in otherwise. The created-account view is never returned to.
            removeSubviews ();
            if (showSyncFolderViewFromAccountCreation) {
                Window.ContentView.AddSubview (createAccountView);
            } else {
                Window.ContentView.AddSubview (authenticationView);
            }
        }
        
        /* Step 5: End the configuration of the synchronized folder */
        [Action("syncFolderNext:")]
        private void syncFolderNext (NSButton sender) {
            try {
                // Classic and advanced modes both save syncFolderField's value. Classic saves
                // whatever path the field holds, which is the default unless the user changed it.
                string syncFolderStr = syncFolderField.StringValue;
                if (syncFolderStr.Length == 0) {
                    showError (Translations.SYNCFOLDER_NOT_FOUND);
                    return;
                }
                // A missing folder is created, including any missing parent directories, before it
                // is saved.
                if (!Directory.Exists(syncFolderStr)) {
                    Directory.CreateDirectory(syncFolderStr);
                }

                // Save the sync folder choice for the default row
                SynchronizedDir defaultRow = Model.Instance.PathController.GetSynchronizedDirByName("default");
                // Saving a non-empty path is what later stops the window's WillClose handler from
                // disconnecting.
                defaultRow.LocalPath = syncFolderStr;
                defaultRow.IsActive = true;
                defaultRow.Save();

                // Finally, start the monitoring
                removeSubviews ();
                // The window switches to the slideshow only after the save succeeds.
                Window.ContentView.AddSubview (SlideshowView);
                slideshowController.start ();

                // Set the sync folder to the current configuration
                syncFolderSetToDefaultSyncFolder();
                Model.Instance.FinishNewLogin();

            } catch (Exception e) {
                // Any failure here, whether creating the folder or saving the row, shows the error
                // text. It then calls CleanSynchronizedDir on the path controller.
                showError (string.Format (Translations.SAVING_ERROR, e.Message));
                Model.Instance.PathController.CleanSynchronizedDir();
            }
        }
        
        [Action("slideshowPreviousImage:")]
        private void slideshowPreviousImage (NSButton sender) {
            // Moving through images is left to the slideshow controller.
            slideshowController.previousImage ();
        }
        
        [Action("slideshowNextImage:")]
        private void slideshowNextImage (NSButton sender) {
            slideshowController.nextImage ();
        }
        
        [Action("slideshowClose:")]
        private void slideshowClose (NSButton sender) {
            // Stops the slideshow and closes the window. The folder path is saved by then, so the
            // close does not disconnect. The synchronized folder is then opened through the
            // application delegate, and the cast throws if that delegate is not an AppDelegate.
            slideshowController.stop();
            Window.Close ();
            ((AppDelegate)NSApplication.SharedApplication.Delegate).OpenSynchronizedFolder ();
        }
        #endregion
    }
}
