/*
 * Asks the user to confirm before the main window closes, using a warning sheet with Quit and
 * Cancel buttons; on Quit it logs the user out of the sync model if needed, then closes the
 * window.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    public class MainWindowDelegate : NSWindowDelegate
    {
        private NSAlert alert;

        private NSButton exitButton;

        private NSButton cancelButton;

        private NSWindow window;

        public MainWindowDelegate(NSWindow theWindow)
        {
            window = theWindow;
            // The alert is built once and reused for every close attempt.
            alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Warning;
            alert.MessageText = Translations.ACTION_STOP_CONF;
            exitButton = alert.AddButton(Translations.BTN_QUIT);
            cancelButton = alert.AddButton(Translations.BTN_CANCEL);
        }
            
        /// <summary>
        /// Always returns false, so the window stays open; only the sheet's callback can close it.
        /// </summary>
        public override bool WindowShouldClose(MonoMac.Foundation.NSObject sender)
        {
            // Both button states are reset so that a state left from an earlier sheet can't
            // trigger a quit.
            cancelButton.State = NSCellStateValue.Off;
            exitButton.State = NSCellStateValue.Off;

            alert.BeginSheet(window, delegate {
                if (exitButton.State == NSCellStateValue.On)
                {
                    if(Telmeria.Hubic.Sync.Model.Instance.IsLogged) {
                        Telmeria.Hubic.Sync.Model.Instance.Disconnect();
                    }
                    // Close does not ask WindowShouldClose again, so the sheet does not reappear.
                    window.Close();
                }
            });

            return false;
        }
    }    
}
