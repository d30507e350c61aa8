using System;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    /// <summary>
    /// Registered under this name so the Objective-C runtime and the nib can create it and bind its
    /// outlets.
    /// </summary>
    [Register("AboutWindowController")]
    public class AboutWindowController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AboutWindowController(IntPtr handle) : base (handle)
        {
            // Each constructor runs the same empty Initialize hook, whichever way the controller
            // is created.
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindowController(NSCoder coder) : base (coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AboutWindowController() : base("AboutWindow")
        {
            // Passes the nib name "AboutWindow" to the base class, which loads that nib when the
            // window is first needed.
            Initialize();
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Shows the bundle display name with the short version and the build number.
        /// </summary>
        [Outlet]
        private NSTextField aboutVersionLabel { get; set; }

        [Outlet]
        private NSTextField aboutCopyrightLabel { get; set; }

        /// <summary>
        /// Becomes a centred hyperlink to the terms and conditions in WindowDidLoad.
        /// </summary>
        [Outlet]
        private NSTextField aboutLegalMentionsLabel { get; set; }

        [Outlet]
        private NSTextView aboutLicencesTextView { get; set; }

        #endregion

        //strongly typed window accessor
        public new AboutWindow Window
        {
            get
            {
                // Hard cast of the base window; a null window stays null, and a window of any
                // other type throws.
                return (AboutWindow)base.Window;
            }
        }

        #region Inner Methods

        /// <summary>
        /// Disposes each outlet and clears it; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets ()
        {
            if (aboutVersionLabel != null) {
                aboutVersionLabel.Dispose ();
                aboutVersionLabel = null;
            }

            if (aboutCopyrightLabel != null) {
                aboutCopyrightLabel.Dispose ();
                aboutCopyrightLabel = null;
            }

            if (aboutLegalMentionsLabel != null) {
                aboutLegalMentionsLabel.Dispose ();
                aboutLegalMentionsLabel = null;
            }

            if (aboutLicencesTextView != null) {
                aboutLicencesTextView.Dispose ();
                aboutLicencesTextView = null;
            }
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Fills every outlet; base.WindowDidLoad runs first so the window is fully set up before
        /// its views are changed.
        /// </summary>
        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();
           
            // title
            Window.Title = Translations.ABOUT_TITLE;
            
            // version
            string versionLabel = string.Format("{0} v{1}.{2}", NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleDisplayName")).ToString(), NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleShortVersionString")).ToString(), NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleVersion")).ToString());
            // Example: display name "App", short version "2.1" and build "305" give "App
            // v2.1.305"; the three Info.plist values are taken as they are.
            aboutVersionLabel.SetValueForKey((NSString)versionLabel, new NSString("StringValue"));
            
            // copyright
            aboutCopyrightLabel.SetValueForKey(NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("NSHumanReadableCopyright")), new NSString("StringValue"));

            // terms and conditions
            NSMutableAttributedString tacConfig = SystemSettings.setHyperlinkInTextfield(Translations.TERMS_AND_CONDITIONS, Translations.TERMS_AND_CONDITIONS_URL, aboutLegalMentionsLabel);
            // Centre alignment is applied across the whole hyperlink string, from 0 to its length,
            // so the link text sits in the middle of the label.
            NSMutableParagraphStyle parStyle = new NSMutableParagraphStyle();
            parStyle.Alignment = NSTextAlignment.Center;
            tacConfig.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, parStyle, new NSRange(0, tacConfig.Length));
            // The style has already been attached to the string, so the local managed wrapper is
            // released here.
            parStyle.Dispose();
            
            //display copyright & licences
            // get notices
            string copyrightMessage = null;
            // Each notice is read in its own try block, so a missing or unreadable file only
            // blanks that one part and the other parts are still shown.
            string growlCopyright = null;
            string thriftCopyright = null;
            try
            {
                string noticesPath = NSBundle.MainBundle.PathForResource("CopyrightDetails", "txt");
                NSData noticesData = NSData.FromFile(noticesPath);
                copyrightMessage = NSString.FromData(noticesData, NSStringEncoding.UTF8).ToString();
            }
            catch(Exception)
            {
                // Any failure, such as a missing resource, leaves an empty section in place of the
                // text.
                copyrightMessage = string.Empty;
            }
            try
            {
                // The Growl licence comes from the bundle resource growl.licence.
                string growlNoticesPath = NSBundle.MainBundle.PathForResource("growl", "licence");
                NSData growlNoticesData = NSData.FromFile(growlNoticesPath);
                growlCopyright = NSString.FromData(growlNoticesData, NSStringEncoding.UTF8).ToString();
            }
            catch(Exception)
            {
                growlCopyright = string.Empty;
            }
            try
            {
                // The Thrift licence comes from the bundle resource thrift.licence.
                string thriftNoticesPath = NSBundle.MainBundle.PathForResource("thrift", "licence");
                NSData thriftNoticesData = NSData.FromFile(thriftNoticesPath);
                thriftCopyright = NSString.FromData(thriftNoticesData, NSStringEncoding.UTF8).ToString();
            }
            catch(Exception)
            {
                thriftCopyright = string.Empty;
            }
            string licensesText = string.Format ("{0}\n\n{1}\n\n{2}\n\n{3}", Translations.ABOUT_COPYRIGHT, copyrightMessage, growlCopyright, thriftCopyright);
            NSAttributedString atsLicenses = new NSAttributedString(licensesText);
            // Replaces the text view's whole contents with the joined plain text, which carries no
            // attributes.
            aboutLicencesTextView.TextStorage.SetString(atsLicenses);
        }
    }
}
