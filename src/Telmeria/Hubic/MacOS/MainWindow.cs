/*
 * Managed binding for the Objective-C class MainWindow; the native-handle and initWithCoder:
 * constructors both call the same empty Initialize method.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;



namespace Telmeria.Hubic.MacOS
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
