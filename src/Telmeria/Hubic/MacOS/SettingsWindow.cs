/*
 * Declares the window class that a nib can instantiate by its registered name, SettingsWindow.
 * Both constructors call an empty Initialize, so it adds nothing to NSWindow.
 */
using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

namespace Telmeria.Hubic.MacOS
{	
	[Register ("SettingsWindow")]
	public class SettingsWindow : NSWindow
	{
		public SettingsWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public SettingsWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		#region [Init]
		void Initialize (){}
		#endregion

		#region [Actions]

		//! \cond CCodeComment		
		private void ReleaseDesignerOutlets ()
		{
		}
		//! \endcond		
		#endregion
	}
}
