using System;
using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    /// <summary>
    /// The About window class. It holds no logic and is registered under this name so that the nib
    /// can create it.
    /// </summary>
    [Register("AboutWindow")]
    public class AboutWindow : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public AboutWindow(IntPtr handle) : base (handle)
        {
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindow(NSCoder coder) : base (coder)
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
