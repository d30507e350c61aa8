using System;
using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
	/// <summary>
	/// Panel class registered for the sync folder list nib. It holds no logic beyond what NSPanel
	/// provides.
	/// </summary>
	[Register("SyncFolderListWindow")]
	public class SyncFolderListWindow : NSPanel
	{
        #region Constructors

        // Called when created from unmanaged code
        public SyncFolderListWindow(IntPtr handle) : base (handle)
        {
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SyncFolderListWindow(NSCoder coder) : base (coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        private void ReleaseDesignerOutlets ()
        {
        }

        #endregion
	}
}
