/*
 * Process entry point: Main initializes the MonoMac bridge, then runs the Cocoa event loop inside
 * an autorelease pool until the application exits.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;


namespace Telmeria.Hubic.MacOS
{
	public class Application
	{
        #region Entry Point

        static void Main(string[] args)
		{
            #pragma warning disable 612
            NSApplication.Init();

            using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
                NSApplication.Main(args);
            }
            #pragma warning restore 612
        }
		
		#endregion
	}
}
