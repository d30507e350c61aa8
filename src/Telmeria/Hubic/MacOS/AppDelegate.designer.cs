using MonoMac.Foundation;
using System.CodeDom.Compiler;

namespace Telmeria.Hubic.MacOS
{
	partial class AppDelegate
	{
		[Outlet]
		MonoMac.AppKit.NSMenu connectedMenu { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem connectionMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenu disconnectedMenu { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem openFolderMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem goToWebsiteMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem disconnectionMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem toggleSyncMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem syncNowMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem settingsMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem syncStatusMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem usedSpaceDockMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem upgradeMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem aboutConnectedMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem quitConnectedMenuItem { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMenuItem aboutDisconnectedMenuItem { get; set; }
	
		[Outlet]
		MonoMac.AppKit.NSMenuItem quitDisconnectedMenuItem { get; set; }
	
		void ReleaseDesignerOutlets ()
		{
			if (connectedMenu != null) {
				connectedMenu.Dispose ();
				connectedMenu = null;
			}

			if (connectionMenuItem != null) {
				connectionMenuItem.Dispose ();
				connectionMenuItem = null;
			}

			if (disconnectedMenu != null) {
				disconnectedMenu.Dispose ();
				disconnectedMenu = null;
			}
			
			if (openFolderMenuItem != null) {
				openFolderMenuItem.Dispose ();
				openFolderMenuItem = null;
			}
			
			if (goToWebsiteMenuItem != null) {
				goToWebsiteMenuItem.Dispose ();
				goToWebsiteMenuItem = null;
			}

			if (disconnectionMenuItem != null) {
				disconnectionMenuItem.Dispose ();
				disconnectionMenuItem = null;
			}
			
			if (toggleSyncMenuItem != null) {
				toggleSyncMenuItem.Dispose ();
				toggleSyncMenuItem = null;
			}

			if (syncNowMenuItem != null) {
				syncNowMenuItem.Dispose ();
				syncNowMenuItem = null;
			}
			
			if (settingsMenuItem != null) {
				settingsMenuItem.Dispose ();
				settingsMenuItem = null;
			}
			
			if (syncStatusMenuItem != null) {
				syncStatusMenuItem.Dispose ();
				syncStatusMenuItem = null;
			}
			
			if (usedSpaceDockMenuItem != null) {
				usedSpaceDockMenuItem.Dispose ();
				usedSpaceDockMenuItem = null;
			}

			if (upgradeMenuItem != null) {
				upgradeMenuItem.Dispose ();
				upgradeMenuItem = null;
			}
			
			if (aboutConnectedMenuItem != null) {
				aboutConnectedMenuItem.Dispose ();
				aboutConnectedMenuItem = null;
			}
			
			if (quitConnectedMenuItem != null) {
				quitConnectedMenuItem.Dispose ();
				quitConnectedMenuItem = null;
			}
			
			if (aboutDisconnectedMenuItem != null) {
				aboutDisconnectedMenuItem.Dispose ();
				aboutDisconnectedMenuItem = null;
			}

			if (quitDisconnectedMenuItem != null) {
				quitDisconnectedMenuItem.Dispose ();
				quitDisconnectedMenuItem = null;
			}
		}
	}
}
