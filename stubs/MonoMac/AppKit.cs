// Stand-in for MonoMac.AppKit: the application and its main loop, windows, sheets, menus, status item and workspace, printed instead of drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
    public class NSApplication : NSObject
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<NSTimer> timers = new List<NSTimer>();
        static Thread main;
        static bool running;

        public static NSApplication SharedApplication { get; private set; } = new NSApplication();
        public NSApplicationDelegate Delegate { get; set; }
        public NSImage ApplicationIconImage { get; set; }

        public static void Init() { }

        /// <summary>
        /// Cocoa's Main does not return, but this one ends when Terminate clears the running flag,
        /// or when an exception escapes; it then runs any actions still queued, on this thread.
        /// </summary>
        public static void Main(string[] args)
        {
            lock (gate)
            {
                queue.Clear();
                timers.Clear();
                main = Thread.CurrentThread;
                running = true;
            }
            SharedApplication = new NSApplication();
            Nib.Reset();
            UserActions.StartConsole();
            try
            {
                NSBundle.LoadNib(NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"NSMainNibFile").ToString(), SharedApplication);
                SharedApplication.Delegate?.FinishedLaunching(null);
                Run();
            }
            finally
            {
                Action[] rest;
                lock (gate)
                {
                    running = false;
                    rest = queue.ToArray();
                    queue.Clear();
                    timers.Clear();
                }
                foreach (var a in rest)
                    a();
            }
        }

        static void Run()
        {
            while (true)
            {
                Action a;
                lock (gate)
                {
                    if (!running)
                        return;
                    var now = DateTime.UtcNow;
                    var t = timers.OrderBy(x => x.due).FirstOrDefault();
                    if (queue.Count > 0)
                        a = queue.Dequeue();
                    else if (t != null && t.due <= now)
                    {
                        if (t.every > TimeSpan.Zero)
                            t.due = now + t.every;
                        else
                            timers.Remove(t);
                        a = () => t.act?.Invoke();
                    }
                    else
                    {
                        Monitor.Wait(gate, t == null ? -1 : (int)Math.Ceiling((t.due - now).TotalMilliseconds));
                        continue;
                    }
                }
                try { a(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        internal static void Invoke(Action action, bool rethrow = false)
        {
            Exception error = null;
            ManualResetEvent done = null;
            lock (gate)
            {
                if (running && Thread.CurrentThread != main)
                {
                    var d = done = new ManualResetEvent(false);
                    queue.Enqueue(() =>
                    {
                        try { action(); }
                        catch (Exception e) { error = e; }
                        d.Set();
                    });
                    Monitor.Pulse(gate);
                }
            }
            if (done == null)
            {
                action();
                return;
            }
            done.WaitOne();
            if (error != null && rethrow)
                ExceptionDispatchInfo.Capture(error).Throw();
            if (error != null)
                Console.Error.WriteLine(error);
        }

        internal static NSTimer Schedule(NSTimer t)
        {
            lock (gate)
            {
                timers.Add(t);
                Monitor.Pulse(gate);
            }
            return t;
        }

        internal static void Unschedule(NSTimer t)
        {
            lock (gate)
            {
                timers.Remove(t);
                t.act = null;
            }
        }

        /// <summary>
        /// Cocoa's terminate ends the process after WillTerminate; here it only stops the loop so
        /// that Main returns.
        /// </summary>
        public void Terminate(NSObject sender) => Invoke(() =>
        {
            Delegate?.WillTerminate(null);
            lock (gate)
            {
                running = false;
                Monitor.Pulse(gate);
            }
        });

        /// <summary>
        /// Does nothing here, where Cocoa brings the application to the front.
        /// </summary>
        public void ActivateIgnoringOtherApps(bool flag) { }

        /// <summary>
        /// Nothing is drawn or attached to docWindow here; the sheet is only marked visible and
        /// printed.
        /// </summary>
        public void BeginSheet(NSWindow sheet, NSWindow docWindow)
        {
            sheet.visible = true;
            Nib.Print("sheet shown: " + sheet.Title);
        }

        public void EndSheet(NSWindow sheet) { }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void FinishedLaunching(NSObject notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => false;
    }

    public class NSWindow : NSObject
    {
        NSView content;
        internal bool visible;

        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(NSCoder coder) : base(coder) { }

        public event EventHandler WillClose;
        public string Title { get; set; }
        public NSObject WeakDelegate { get; set; }
        public NSWindowDelegate Delegate { get => WeakDelegate as NSWindowDelegate; set => WeakDelegate = value; }
        public NSToolbar Toolbar { get; set; }

        public NSView ContentView
        {
            get => content ?? (ContentView = new NSView());
            set { content = value; value.win = this; }
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            visible = true;
            Nib.Print("window shown: " + Title);
        }

        public void OrderOut(NSObject sender)
        {
            if (visible)
                Nib.Print("window ordered out: " + Title);
            visible = false;
        }

        public void PerformClose(NSObject sender)
        {
            if (Delegate?.WindowShouldClose(this) != false)
                Close();
        }

        public void Close()
        {
            WillClose?.Invoke(this, EventArgs.Empty);
            if (visible)
                Nib.Print("window closed: " + Title);
            visible = false;
        }
    }

    public class NSPanel : NSWindow
    {
        public NSPanel() { }
        public NSPanel(IntPtr handle) : base(handle) { }
        public NSPanel(NSCoder coder) : base(coder) { }
    }

    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
    }

    public class NSWindowController : NSObject
    {
        string nib;
        NSWindow window;

        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        public NSWindowController(string windowNibName) { nib = windowNibName; }

        public virtual NSWindow Window
        {
            get
            {
                if (nib != null)
                {
                    string n = nib;
                    nib = null;
                    NSBundle.LoadNib(n, this);
                    WindowDidLoad();
                }
                return window;
            }
            set => window = value;
        }

        public virtual void WindowDidLoad() { }

        public void Close() => window?.Close();
    }

    public enum NSAlertStyle { Warning, Informational, Critical }

    public enum NSAlertButtonReturn { First = 1000 }

    public class NSAlert : NSObject
    {
        internal static NSAlert Current;
        readonly List<NSButton> buttons = new List<NSButton>();
        Action<int> done;

        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; }

        public NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title };
            buttons.Add(b);
            return b;
        }

        public void BeginSheet(NSWindow window) => BeginSheetForResponse(window, null);

        public void BeginSheet(NSWindow window, Action onEnded) => BeginSheetForResponse(window, r => onEnded());

        public void BeginSheetForResponse(NSWindow window, Action<int> onEnded)
        {
            if (buttons.Count == 0)
                AddButton("OK");
            Current = this;
            done = onEnded;
            Nib.Print("sheet: " + MessageText + " [" + string.Join("|", buttons.Select(b => b.Title)) + "]");
        }

        internal void Click(int index)
        {
            var clicked = buttons[index];
            foreach (var b in buttons)
                b.State = b == clicked ? NSCellStateValue.On : NSCellStateValue.Off;
            Current = null;
            done?.Invoke((int)NSAlertButtonReturn.First + index);
        }
    }

    public enum NSPanelButtonType { Cancel, Ok }

    public class NSOpenPanel : NSPanel
    {
        internal static NSOpenPanel Current;
        Action<int> done;

        public static NSOpenPanel OpenPanel => new NSOpenPanel();
        public bool CanChooseDirectories { get; set; }
        public bool CanChooseFiles { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public bool CanCreateDirectories { get; set; }
        public NSUrl[] Urls { get; private set; } = new NSUrl[0];

        public void BeginSheet(NSWindow window, Action<int> resultHandler)
        {
            Current = this;
            done = resultHandler;
            Nib.Print("open panel");
        }

        internal void Pick(string path)
        {
            Urls = new[] { new NSUrl(path) };
            Current = null;
            done((int)NSPanelButtonType.Ok);
        }
    }

    public class NSMenu : NSObject
    {
        internal readonly List<NSMenuItem> items = new List<NSMenuItem>();
        public string Title { get; set; }
    }

    public class NSMenuItem : NSObject
    {
        internal NSMenu menu;
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
    }

    public class NSStatusBar : NSObject
    {
        public static NSStatusBar SystemStatusBar => new NSStatusBar();
        /// <summary>
        /// The length argument is ignored here, and the new item is also kept in Last.
        /// </summary>
        public NSStatusItem CreateStatusItem(float length) => NSStatusItem.Last = new NSStatusItem();
    }

    public class NSStatusItem : NSObject
    {
        internal static NSStatusItem Last;
        NSMenu menu;

        NSImage image;

        public bool HighlightMode { get; set; }

        public NSImage Image
        {
            get => image;
            set
            {
                if (value?.Name != image?.Name)
                    Nib.Print("status icon: " + value?.Name);
                image = value;
            }
        }

        public NSMenu Menu
        {
            get => menu;
            set
            {
                menu = value;
                Nib.Print("status menu: " + value?.Title);
            }
        }
    }

    public enum NSWorkspaceIconCreationOptions { ExcludeQuickDrawElementsIconCreationOption = 2 }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace => new NSWorkspace();

        /// <summary>
        /// Nothing is opened here, where Cocoa opens the file in its default application; the path
        /// is only printed and true returned.
        /// </summary>
        public bool OpenFile(string fullPath)
        {
            Nib.Print("opened: " + fullPath);
            return true;
        }

        /// <summary>
        /// Gives a blank 512 by 512 image whatever the path, unlike Cocoa, which returns the file's
        /// own icon; SetIconforFile below sets nothing and returns true.
        /// </summary>
        public NSImage IconForFile(string fullPath) => new NSImage(new SizeF(512, 512));

        public bool SetIconforFile(NSImage image, string fullPath, NSWorkspaceIconCreationOptions options) => true;
    }

    public enum NSCompositingOperation { SourceOver = 2, PlusDarker = 13 }

    public class NSImage : NSObject
    {
        readonly byte[] bytes = new byte[0];

        public NSImage(NSData data) { bytes = data?.bytes; }
        public NSImage(SizeF size) { Size = size; }

        public SizeF Size { get; }
        internal string Name { get; private set; }

        public static NSImage ImageNamed(string name)
        {
            // Only files under Contents/Resources with no extension or a .png, .icns or .tiff
            // ending are tried, and each call makes a new image; Cocoa also finds system image
            // names and caches images by name.
            string p = new[] { "", ".png", ".icns", ".tiff" }.Select(e => NSBundle.Resource(name + e)).FirstOrDefault(File.Exists);
            return p == null ? null : new NSImage(NSData.FromFile(p)) { Name = name };
        }

        /// <summary>
        /// Returns the raw bytes the image was built from, not TIFF data as in Cocoa; the drawing
        /// calls below do nothing.
        /// </summary>
        public NSData AsTiff() => new NSData(bytes);
        public void LockFocus() { }
        public void UnlockFocus() { }
        public void DrawInRect(RectangleF dstRect, RectangleF srcRect, NSCompositingOperation operation, float delta) { }
    }

    public class NSColor : NSObject
    {
        public static NSColor Blue => new NSColor();
    }

    public enum NSTextAlignment { Left, Right, Center }

    public class NSMutableParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; }
    }

    public class NSAnimationContext : NSObject
    {
        public static NSAnimationContext CurrentContext { get; } = new NSAnimationContext();
        /// <summary>
        /// Duration is stored, but nothing animates here.
        /// </summary>
        public double Duration { get; set; }
        public static void BeginGrouping() { }
        public static void EndGrouping() { }
    }
}
