using MonoMac.AppKit;
using MonoMac.Foundation;



namespace Telmeria.Hubic.MacOS
{
    /*
     * Class that creates an animated icon in the MAC OS' notification bar
     */
	public class AnimatedStatusIcon : AnimatedIcon
	{
		public readonly NSStatusItem statusItem;

		public AnimatedStatusIcon ()
		{
            // These are the animation frames. The extension is appended later, so
            // "status_icon_synced1" becomes "status_icon_synced1.status.png".
            this.imageNames = new string[] { "status_icon_synced1", "status_icon_synced2", "status_icon_synced3" };

			// Create the status launcher item
			this.statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem (30f);

			this.statusItem.HighlightMode = true;
			// This idle icon is shown until start() is called.
			this.statusItem.Image = NSImage.ImageNamed (this.formattedImageName ("status_icon"));
		}

        protected override void applyImage(NSImage image)
        {
            this.statusItem.Image = image;
        }

        protected override string imageExtension()
        {
            return "status.png";
        }
	}
}
