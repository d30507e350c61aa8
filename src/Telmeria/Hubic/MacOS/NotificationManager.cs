/*
 * Sends info, warning and error notifications through Growl and reacts when a user clicks one. It
 * sets itself as the bridge's delegate, so the bridge takes the app name, icon and registration
 * ticket from it. A click context of "ResendActivationMail" asks the app delegate to resend the
 * mail. Any other context is opened as a path or URL, and no context opens the synchronized
 * folder.
 */
using System;
using MonoMac.Growl;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    public class NotificationManager : GrowlDelegate
    {
        /// <summary>
        /// TIFF data is made once in the constructor and reused for every notification.
        /// </summary>
        private NSData iconData;
        private NSData informationIconData;
        private NSData warningIconData;
        private NSData errorIconData;

        public NotificationManager()
        {
            iconData = MonoMac.AppKit.NSImage.ImageNamed("hubic").AsTiff();
            informationIconData = MonoMac.AppKit.NSImage.ImageNamed("event_icon_info").AsTiff();
            warningIconData = MonoMac.AppKit.NSImage.ImageNamed("event_icon_warning").AsTiff();
            errorIconData = MonoMac.AppKit.NSImage.ImageNamed("event_icon_error").AsTiff(); 

            // From here the bridge sends its registration and click callbacks to this instance.
            GrowlApplicationBridge.WeakDelegate = this;
        }

        /// <summary>
        /// Does nothing when balloons are turned off in the global options or Growl is not
        /// installed. A non-null url becomes the click context, priority is 0 and the notification
        /// is not sticky.
        /// </summary>
        public void showInfoMessage(string message, string originalTitle = null, string url = null)
        {
            if (canShowNotifications()==false)
                return;

            MonoMac.Foundation.NSObject data = null;
            if(url!=null)
                data = (NSString)url;
            // "Info" is the notification name given to Growl, next to "Warning" and "Error" in the
            // other two methods.
            GrowlApplicationBridge.Notify(title(originalTitle), message, "Info", informationIconData, 0, false, data);
        }

        public void showErrorMessage(string message, string originalTitle = null, string url = null)
        {
	        // Same steps as showInfoMessage, using the error icon and the name "Error".
	        if (canShowNotifications()==false)
				return;

			MonoMac.Foundation.NSObject data = null;
			if(url!=null)
				data = (NSString)url;
			GrowlApplicationBridge.Notify(title(originalTitle), message, "Error", errorIconData, 0, false, data);	        
        }

        public void showWarningMessage(string message, string originalTitle = null, string url = null)
        {
	        // Same steps as showInfoMessage, using the warning icon and the name "Warning".
	        if (canShowNotifications()==false)
				return;

			MonoMac.Foundation.NSObject data = null;
			if(url != null)
				data = (NSString)url;
			GrowlApplicationBridge.Notify(title(originalTitle), message, "Warning", warningIconData, 0, false, data);	        
        }

        private bool canShowNotifications()
        {
            return GlobalOptions.Instance.DisplayBalloons && GrowlApplicationBridge.IsGrowlInstalled();
        }

        /// <summary>
        /// A title supplied by the caller is used as is. Without one, the logged-in login is used,
        /// and the app name is used if reading the login throws.
        /// </summary>
        private string title(string originalTitle=null)
        {
        	string title = originalTitle;
			try {
				if (title == null) {
				    title = Telmeria.Hubic.Sync.Model.Instance.Option.Identifiers.Login;
				}                
            } catch (Exception) {
			    title = Translations.APP_NAME;
			}
			return title;
        }

        public override NSDictionary RegistrationDictionaryForGrowl() {
            // The registration dictionary is read from GrowlRegistrationTicket.plist in the bundle
            // resources.
            string plistPath = NSBundle.MainBundle.PathForResource("GrowlRegistrationTicket", "plist");
            return NSDictionary.FromFile(plistPath);
        }
        public override string ApplicationNameForGrowl ()
        {
            return Translations.APP_NAME;
        }

        public override NSData ApplicationIconDataForGrowl ()
        {
            return iconData;
        }

        /// <summary>
        /// Routes a click by the context that was attached when the notification was sent.
        /// </summary>
        public override void GrowlNotificationWasClicked (NSObject clickContext)
        {
            if (clickContext != null)
            {
                // This is a fixed marker string, so it is checked before the context is treated as
                // a path or URL.
                if((string)(NSString)clickContext == "ResendActivationMail")
                {
                    ((AppDelegate)NSApplication.SharedApplication.Delegate).ResendActivationMail();
                }
                else
                {
                    // Any other context is handed to the OS to open.
                    System.Diagnostics.Process.Start((string)(NSString)clickContext);
                }
            }
            else
            {
                ((AppDelegate)NSApplication.SharedApplication.Delegate).OpenSynchronizedFolder();
            }
        }
    }
}
