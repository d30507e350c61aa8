/*
 * Defines an immutable notification record and stateless AppKit helpers. One helper gives a file
 * or folder a custom icon by drawing an overlay image on a system icon. The others build blue,
 * underlined link text and put it into a text field.
 */
using System;
using System.IO;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Drawing;

namespace Telmeria.Hubic.MacOS
{
	/// <summary>
	/// Fields are readonly, so an event cannot change after construction; the parameterless form
	/// yields Unknown with null message and url.
	/// </summary>
	public class InfoEvent {
		public readonly String Message;
		public readonly InfoEventType Type;
		public readonly String Url;

		public InfoEvent()
		{
			Message = null;
			Type = InfoEventType.Unknown;
			Url = null;
		}
		public InfoEvent(String TheMessage, InfoEventType TheType, String TheUrl)
		{
			Message = TheMessage;
			Type    = TheType;
			Url     = TheUrl;
		}
		public InfoEvent(String TheMessage, InfoEventType TheType)
		{
			Message = TheMessage;
			Type    = TheType;
			Url     = null;
		}
	}


	public class SystemSettings
	{
		#region Public methods
		public SystemSettings()
		{}

		public static void AddToFavorites() {}

		public static void CustomizeIcon(string filePath, string icnsName)
		{
			// A folder that already has an "Icon\r" file, where Finder keeps custom folder icons,
			// is left unchanged.
			if (Directory.Exists(filePath) && File.Exists(filePath + "/Icon\r"))
				return;

			// The base picture is the icon of /bin when that folder exists, otherwise the target's
			// own icon.
			NSImage imageToSave = NSWorkspace.SharedWorkspace.IconForFile((Directory.Exists("/bin") ? "/bin" : filePath));
			NSImage overlay = NSImage.ImageNamed(icnsName);

			SizeF finalSize = new SizeF(512, 512);
			RectangleF rect = new RectangleF(new PointF(0, 0), finalSize);
			NSImage image = new NSImage(finalSize);

			image.LockFocus();
			// Both images are scaled to fill the whole 512x512 canvas, and the overlay is blended
			// with PlusDarker.
			imageToSave.DrawInRect(rect, new RectangleF(0, 0, imageToSave.Size.Width, imageToSave.Size.Height), NSCompositingOperation.SourceOver, 1);
			overlay.DrawInRect(rect, new RectangleF(0, 0, overlay.Size.Width, overlay.Size.Height), NSCompositingOperation.PlusDarker, 1);
			image.UnlockFocus();            

			NSWorkspace.SharedWorkspace.SetIconforFile(image, filePath, NSWorkspaceIconCreationOptions.ExcludeQuickDrawElementsIconCreationOption);
		}
		#endregion

		#region hyperlink label
		public static NSMutableAttributedString hyperlinkFromString(string instring, string url = null) {
			NSMutableAttributedString attrString = new NSMutableAttributedString(instring);
			var range = new NSRange(0, attrString.Length);
			attrString.BeginEditing();
			// With a null url the text is only styled blue and underlined, with no link target.
			if (url != null) {
				attrString.AddAttribute(NSAttributedString.LinkAttributeName, (NSString) url, range);
			}
			attrString.AddAttribute (NSAttributedString.ForegroundColorAttributeName, NSColor.Blue, range);
			attrString.AddAttribute (NSAttributedString.UnderlineStyleAttributeName, new NSNumber(1), range);
			attrString.EndEditing ();
			return attrString;
		}
		public static NSMutableAttributedString setHyperlinkInTextfield(string instring, string url, NSTextField textField){
			// An NSTextField shows clickable links only when it allows editing text attributes and
			// is selectable.
			textField.AllowsEditingTextAttributes = true;
			textField.Selectable = true;
			NSMutableAttributedString attrString = hyperlinkFromString (instring, url);
			textField.Cell.AttributedStringValue = attrString;

			return attrString;

		}
		#endregion
	}
}
