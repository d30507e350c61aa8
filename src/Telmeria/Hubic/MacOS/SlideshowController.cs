/*
 * Shows slideshow images side by side in a scroll view and pages through them on timers.
 * initialize reads the manifest and downloads every image on a background thread, then builds one
 * image view per image on the main thread; isInitializing and mustStartAfterInitializing let start
 * be called before that work ends. Each move to an index scrolls the document view, schedules a
 * timer for that image's Time whose firing calls nextImage, and tells the window controller about
 * the move.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using System.Drawing;
using System.Globalization;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.Miscellaneous;

namespace Telmeria.Hubic.MacOS
{
	public class SlideshowController : NSObject
	{
		public NSScrollView scrollView;
		public MainWindowController windowController;
		
		SlideshowImage[] images;
		int index;
		bool isInitializing;
		bool mustStartAfterInitializing;
		
		NSTimer timer;
		
		public SlideshowController() : base()
		{
			index = 0;
			isInitializing = false;
			mustStartAfterInitializing = false;
			timer = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (scrollView != null)
			{
				// Detaches every image view from the document view before the object is released.
				foreach (NSView view in ((NSView)scrollView.DocumentView).Subviews)
				{
					view.RemoveFromSuperview();
				}
			}
			
			base.Dispose(disposing);
		}
		
		float getContentWidth()
		{
			return scrollView.ContentSize.Width;
		}
		
		float getContentHeight()
		{
			return scrollView.ContentSize.Height;
		}
		
		void goToCurrentIndex(bool animated = true)
		{
			try
			{
				stopTimer();

				// Image views sit one content width apart, so index 2 with a 400-point width
				// scrolls to x = 800.
				PointF newBoundsOrigin = new PointF(index * getContentWidth(), 0);

				if (animated)
				{
					NSAnimationContext.BeginGrouping();
					NSAnimationContext.CurrentContext.Duration = 0.5;
					((NSView)((NSView)scrollView.DocumentView).Animator).SetBoundsOrigin(newBoundsOrigin);
					NSAnimationContext.EndGrouping();
				}
				else
				{
					((NSView)scrollView.DocumentView).ScrollPoint(newBoundsOrigin);
				}

				startTimer();

				windowController.slideshowUpdated();
			}
			catch (Exception)
			{
			}
		}
		
		void stopTimer()
		{
			if (timer != null)
			{
				timer.Invalidate();
				timer = null;
			}
		}
		
		void startTimer()
		{
			stopTimer();
			
			try
			{
				// The timer waits for this image's Time and then calls nextImage; at the last
				// image nextImage does nothing, so advancing stops there.
				timer = NSTimer.CreateScheduledTimer(images[index].Time, () => {
					nextImage();
				});
			}
			catch (Exception)
			{
			}
		}
		
		public void initialize()
		{
			// A second call while the background work is still running is ignored.
			if (isInitializing) return;
		
			isInitializing = true;
			
			// Parse manifest and fill images array
			NSThread.Start (() => {
				// A manifest that can't be read leaves the slideshow empty; initializing ends all the same.
				try
				{
					SlideshowManifest manifest = SlideshowManifest.Fetch(Model.Instance.AccountHandler.GetSlideshowUrl(CultureInfo.CurrentCulture));
			
					images = new SlideshowImage[manifest.Images.Count];
				
					int n = 0;
					foreach (SlideshowImage image in manifest.Images)
					{
						images[n++] = image;
					}
				
					// Download all images
					NSData[] imageData = new NSData[images.Length];
				
					for (int i = 0 ; i < images.Length ; i++)
					{
						NSUrl u = new NSUrl(images[i].Url);
						imageData[i] = NSData.FromUrl(u);
						u.Dispose();
					}

					InvokeOnMainThread(() => {
						float contentWidth = getContentWidth();
						float contentHeight = getContentHeight();
				
						scrollView.DocumentView = new NSView(new RectangleF(0, 0, contentWidth * images.Length, contentHeight));
				
						for (int i = 0 ; i < images.Length ; i++)
						{
							NSImageView imageView = new NSImageView(new RectangleF(i * contentWidth, 0, contentWidth, contentHeight));
							imageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
							imageView.Image = new NSImage(imageData[i]);
							((NSView)scrollView.DocumentView).AddSubview(imageView);
							imageView.Dispose();
						}
					});
				}
				catch (Exception)
				{
				}
				
				// Runs whether or not loading succeeded, then on the main thread clears the flag
				// and performs any start requested in the meantime.
				InvokeOnMainThread(() => {
					isInitializing = false;
				
					if (mustStartAfterInitializing)
					{
						mustStartAfterInitializing = false;
						start();
					}
				});
			});
		}
		
		public bool isReady()
		{
			return !isInitializing;
		}
		
		public void start()
		{
			if (isInitializing)
			{
				// Deferred: the end of initialize calls start once loading is done.
				mustStartAfterInitializing = true;
			}
			else
			{
				// Always restarts from the first image, jumping there without animation.
				index = 0;
				goToCurrentIndex(false);
				startTimer();
			}
		}
		
		public void stop()
		{
			stopTimer();
		}
		
		public void previousImage()
		{
			if (hasPreviousImage())
			{
				index--;
				goToCurrentIndex();
			}
		}
		
		public void nextImage()
		{
			if (hasNextImage())
			{
				index++;
				goToCurrentIndex();
			}
		}
		
		public bool hasPreviousImage()
		{
			if (images == null) return false;
		
			return index > 0;
		}
		
		public bool hasNextImage()
		{
			try
			{
				// If images is null this throws and falls through to false; an empty array gives 0
				// < -1, which is also false.
				return (index < (images.Length - 1));
			}
			catch (Exception)
			{
			}
			
			return false;
		}
	}
}
