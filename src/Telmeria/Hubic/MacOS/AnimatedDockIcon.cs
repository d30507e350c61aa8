/*
 * Animates the application's Dock icon through three synced-state frames, taking its images from
 * the "dock.icns" variants and assigning each frame as the app icon.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    public class AnimatedDockIcon : AnimatedIcon
    {
        public AnimatedDockIcon()
        {
            // The frame names go to the AnimatedIcon base, which combines them with
            // imageExtension().
            imageNames = new string[] {
                "status_icon_synced1", 
                "status_icon_synced2", 
                "status_icon_synced3"
            };
        }

        protected override void applyImage(NSImage image)
        {
            // Each frame replaces the application icon that is shown in the Dock.
            NSApplication.SharedApplication.ApplicationIconImage = image;
        }

        protected override string imageExtension()
        {
            return "dock.icns";
        }
    }
}
