/*
 * Cycles a subclass's images on a main-thread repeating timer. Subclasses fill imageNames and
 * supply applyImage, which displays an image, and imageExtension, which formattedImageName appends
 * to bare names. start shows the first image and schedules the timer. stop invalidates the timer
 * and can show a still image.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Telmeria.Hubic.MacOS
{
    /*
     * Abstract class that deals with animated icons
     */
    public abstract class AnimatedIcon : NSObject
    {
        private NSTimer animatedIconTimer;
        /// <summary>
        /// Index of the next image to show; after each tick it stays between 0 and
        /// imageNames.Length - 1.
        /// </summary>
        private int animatedIconCount;
        protected string[] imageNames;

        public AnimatedIcon()
        {
            this.animatedIconTimer = null;
            this.animatedIconCount = 0;
        }


        protected abstract void applyImage(NSImage image);

        protected abstract string imageExtension();


        /*
         * Method to be called to start the animation
         */
        public void start()
        {
            if (this.animatedIconTimer == null) {
                this.InvokeOnMainThread(delegate {

                    try {
                        applyImage(NSImage.ImageNamed(this.formattedImageName(this.imageNames[0])));
                        // The next tick shows index 1; if this first lookup fails, the count stays
                        // at 0 and the timer still starts.
                        this.animatedIconCount = 1;
                    } catch (Exception) {
                    }


                    // Create the timer to switch between every image every 0.25 seconds
                    this.animatedIconTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, 250), () => {
                        try {
                            // With three names, start shows index 0 and ticks show 1 and 2; the
                            // count then reaches 3 and wraps to 0, so the cycle repeats.
                            NSImage i = NSImage.ImageNamed(this.formattedImageName(this.imageNames[this.animatedIconCount++]));
                            if (i != null) {
                                applyImage(i);     
                            }
                        } catch (Exception) {
                            // A failed lookup or apply restarts the cycle at the first image.
                            this.animatedIconCount = 0;
                        }
                        // If we reached the last image, starts from the beginning
                        if (this.animatedIconCount >= this.imageNames.Length) {
                            this.animatedIconCount = 0;
                        }
                    });
                    
                });
            }
        }

        /*
         * Method to be called to stop the animation
         */
        public void stop(string imageName)
        {
            if (this.animatedIconTimer != null) {
                this.animatedIconTimer.Invalidate();
                this.animatedIconTimer = null;
                this.animatedIconCount = 0;
            }
            // Runs whether or not a timer was active, so stop can also just set a still image.
            if (imageName != null) {
                applyImage(NSImage.ImageNamed(this.formattedImageName(imageName)));
            }
        }


        protected string formattedImageName (string baseName)
        {
            string extension = string.Format(".{0}", imageExtension());
            // With extension status.png, status_icon becomes status_icon.status.png, and a name
            // already ending in .status.png is returned as is.
            if (baseName.EndsWith(extension)) {
                return baseName;
            }
            else {
                return string.Format("{0}{1}", baseName, extension);
            }
        }
    }
}
