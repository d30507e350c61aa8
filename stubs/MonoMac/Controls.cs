// Stand-in for the views, controls, cells and toolbar of MonoMac.AppKit: state only, no drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
    public enum NSCellStateValue { Mixed = -1, Off, On }

    public enum NSButtonType { MomentaryLightButton, Switch = 3, Radio }

    public enum NSImageScale { ProportionallyUpOrDown = 3 }

    public class NSView : NSObject
    {
        internal readonly List<NSView> subs = new List<NSView>();
        internal NSView sup;
        internal NSWindow win;

        public NSView() { }
        public NSView(RectangleF frameRect) { Frame = frameRect; }

        public RectangleF Frame { get; set; }
        public bool Hidden { get; set; }
        public NSView[] Subviews => subs.ToArray();
        public NSView Superview => sup;
        /// <summary>
        /// Returns the view itself, so changes made through it apply at once; Cocoa returns a proxy
        /// that animates them.
        /// </summary>
        public NSObject Animator => this;

        internal bool Shown => !Hidden && (sup != null ? sup.Shown : win != null && win.visible);

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            subs.Add(aView);
            aView.sup = this;
            if (win != null)
                Nib.Print("view shown: " + aView.Name);
        }

        public void RemoveFromSuperview()
        {
            sup?.subs.Remove(this);
            sup = null;
        }

        /// <summary>
        /// Both do nothing here; no bounds origin or scroll position is kept.
        /// </summary>
        public void SetBoundsOrigin(PointF newOrigin) { }
        public void ScrollPoint(PointF aPoint) { }
        public bool BecomeFirstResponder() => true;
    }

    public class NSControl : NSView
    {
        public bool Enabled { get; set; } = true;
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
    }

    public class NSButton : NSControl
    {
        NSButtonType type;
        public string Title { get; set; }
        public NSCellStateValue State { get; set; }

        public void SetButtonType(NSButtonType aType) => type = aType;

        public void PerformClick(NSObject sender)
        {
            if (!Enabled)
            {
                Nib.Print("not enabled: " + (Name ?? Title));
                return;
            }
            if (type == NSButtonType.Switch)
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            if (type == NSButtonType.Radio)
                State = NSCellStateValue.On;
            Nib.Send(Target, Action, this);
        }
    }

    public class NSPopUpButton : NSButton
    {
        internal readonly List<string> items = new List<string>();
        int selected;

        public void RemoveAllItems()
        {
            items.Clear();
            selected = 0;
        }

        public void AddItems(string[] itemTitles) => items.AddRange(itemTitles);

        // As Cocoa's pop-up: a title that no item has is added as a new item, and selected.
        public void SetTitle(string aString)
        {
            if (!items.Contains(aString))
                items.Add(aString);
            selected = items.IndexOf(aString);
        }

        public string TitleOfSelectedItem => selected < items.Count ? items[selected] : null;
    }

    public class NSTextField : NSControl
    {
        public event EventHandler Changed;
        public string StringValue { get; set; } = "";
        public int IntegerValue => int.TryParse(StringValue, out int i) ? i : 0;
        public NSCell Cell { get; }
        public NSTextField() { Cell = new NSCell { textField = this }; }
        public bool AllowsEditingTextAttributes { get; set; }
        public bool Selectable { get; set; }

        internal void Edit(string text)
        {
            StringValue = text;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSSecureTextField : NSTextField { }

    public class NSTextView : NSView
    {
        public NSTextView() { TextStorage = new NSTextStorage(this); }
        public NSTextStorage TextStorage { get; }
    }

    public class NSTextStorage : NSMutableAttributedString
    {
        readonly NSTextView view;

        internal NSTextStorage(NSTextView v) : base("") { view = v; }

        public void SetString(NSAttributedString attrString)
        {
            Value = attrString.Value;
            if (view.Shown)
                Nib.Print("text: " + (Value.Length > 200 ? Value.Substring(0, 200) : Value));
        }
    }

    public class NSScrollView : NSView
    {
        NSObject document;

        public NSObject DocumentView
        {
            get => document;
            set
            {
                document = value;
                if (value is NSView v)
                    v.sup = this;
            }
        }

        /// <summary>
        /// This is the whole frame size here; Cocoa's content size leaves out borders and
        /// scrollers.
        /// </summary>
        public SizeF ContentSize => Frame.Size;
    }

    public class NSBox : NSView
    {
        public string Title { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double DoubleValue { get; set; }
    }

    public class NSSlider : NSControl
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double DoubleValue { get; set; }
        public int IntValue { get => (int)DoubleValue; set => DoubleValue = value; }
    }

    public class NSImageView : NSView
    {
        public NSImageView() { }
        public NSImageView(RectangleF frameRect) : base(frameRect) { }
        public NSImage Image { get; set; }
        public NSImageScale ImageScaling { get; set; }
    }

    public class NSBrowser : NSControl { }

    public class NSTableColumn : NSObject { }

    public class NSTableView : NSControl
    {
        internal readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        internal NSCell[] cells = new NSCell[0];

        public NSObject DataSource { get; set; }
        public NSObject Delegate { get; set; }
        public int ClickedRow { get; internal set; } = -1;

        /// <summary>
        /// Every row's cell is requested at once, and only the first column is used; Cocoa reloads
        /// lazily and asks for cells as visible rows are drawn.
        /// </summary>
        public void ReloadData()
        {
            var column = columns.FirstOrDefault();
            int n = (int)(Ask("numberOfRowsInTableView:", this) ?? 0);
            cells = new NSCell[n];
            Nib.Print("table " + Name + ": " + n + " rows");
            for (int i = 0; i < n; i++)
            {
                var c = cells[i] = (NSCell)Ask("tableView:dataCellForTableColumn:row:", this, column, i) ?? new NSButtonCell();
                Ask("tableView:willDisplayCell:forTableColumn:row:", this, c, column, i);
                Nib.Print("row " + i + ": " + c.Title + " (" + c.State + ")");
            }
        }

        /// <summary>
        /// Each selector is tried first on DataSource and then on Delegate; Cocoa sends data-source
        /// and delegate messages only to their own objects.
        /// </summary>
        object Ask(string selector, params object[] args)
        {
            foreach (var o in new[] { DataSource, Delegate })
            {
                var m = Nib.Method(o, selector);
                if (m != null)
                    return Nib.Call(m, o, args);
            }
            return null;
        }
    }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(IntPtr handle) : base(handle) { }
        public virtual string Title { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
        internal NSTextField textField;
        private NSAttributedString attributed;
        // A text field's cell holds the field's text: setting it shows on the field.
        public NSAttributedString AttributedStringValue
        {
            get => attributed;
            set { attributed = value; if (textField != null) textField.StringValue = value.Value; }
        }
    }

    public class NSButtonCell : NSCell
    {
        public bool AllowsMixedState { get; set; }
        /// <summary>
        /// Ignores its argument here, unlike NSButton.SetButtonType above and Cocoa.
        /// </summary>
        public void SetButtonType(NSButtonType aType) { }
    }

    public class NSBrowserCell : NSCell
    {
        public NSBrowserCell(IntPtr handle) : base(handle) { }
        public virtual void DrawInteriorWithFrame(RectangleF cellFrame, NSView inView) { }
    }

    public class NSToolbar : NSObject
    {
        /// <summary>
        /// The delegate is never called here, so no toolbar items are made.
        /// </summary>
        public NSToolbarDelegate Delegate { get; set; }
        public string SelectedItemIdentifier { get; set; }
    }

    public class NSToolbarItem : NSObject
    {
        public string Label { get; set; }
        public string Identifier { get; set; }
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
    }

    public class NSToolbarDelegate : NSObject
    {
        public virtual string[] SelectableItemIdentifiers(NSToolbar toolbar) => null;
        public virtual NSToolbarItem WillInsertItem(NSToolbar toolbar, string itemIdentifier, bool willBeInserted) => null;
        public virtual void WillAddItem(NSNotification notification) { }
        public virtual void DidRemoveItem(NSNotification notification) { }
        public virtual string[] DefaultItemIdentifiers(NSToolbar toolbar) => null;
        public virtual string[] AllowedItemIdentifiers(NSToolbar toolbar) => null;
    }
}
