/*
 * Subclasses NSBrowser with a settable cell class exported as cellClass.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace MonoMac.AppKit
{
	public class NSBrowserHubic : NSBrowser
	{
		public NSBrowserHubic ()
		{
		}
		[Export ("cellClass")]
		public MonoMac.ObjCRuntime.Class CellClass { get; set; }
	}
}
