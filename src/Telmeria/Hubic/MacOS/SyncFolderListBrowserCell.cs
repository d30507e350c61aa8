using System;
using System.Drawing;

using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

namespace Telmeria.Hubic.MacOS
{
	/// <summary>
	/// This browser cell draws a real NSButton checkbox in place of its own content.
	/// </summary>
	public class SyncFolderListBrowserCell : NSBrowserCell
	{
		public readonly NSButton button;

		public SyncFolderListBrowserCell (IntPtr handle) : base (handle)
		{
			this.button = new NSButton ();
			button.SetButtonType (NSButtonType.Switch);
		}

		// default implementation change the button title, but not the title of the cell!
		// completely unusable without subclassing
		public override string Title {
			get {
				return base.Title;
			}
			// The title is copied to the button, because the button is what gets drawn.
			set {
				base.Title = value;
				this.button.Title = value;
			}
		}

		public override NSCellStateValue State {
			get {
				return base.State;
			}
			// The state is mirrored for the same reason, so the checkbox shows the cell's state.
			set {
				base.State = value;
				this.button.State = value;
			}
		}



		// WILL BE CALLED ON THE MAIN THREAD
		public override void DrawInteriorWithFrame (RectangleF cellFrame, NSView inView)
		{
			// The frame is updated on every draw to stay aligned, while the button is added to the
			// view only once.
			this.button.Frame = cellFrame;
			if (this.button.Superview != inView) {
				inView.AddSubview (this.button);
			}
		}

	}
}
