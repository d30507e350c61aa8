/*
 * Declares the window class that a nib can instantiate by its registered name, StatusWindow. Its
 * constructors call an empty Initialize, so it adds nothing to NSWindow.
 */
using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

namespace Telmeria.Hubic.MacOS
{
	[Register ("StatusWindow")]
	public class StatusWindow : NSWindow
	{
		public StatusWindow (IntPtr handle) : base (handle) {
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public StatusWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		#region [Init]
		void Initialize () {}
		#endregion
		
		#region [Destructeur]
		
		//! \cond CCodeComment		
		private void ReleaseDesignerOutlets ()
		{
			
		}
		//! \endcond		
		
		#endregion
	}
}
