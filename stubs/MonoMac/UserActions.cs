// Stand-in only: what a person does with the windows, menus, sheets and notifications (for tests, and the stdin console).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.Growl;

namespace MonoMac.AppKit
{
    public static class UserActions
    {
        static bool console;

        public static void Click(string name) => On(() =>
        {
            switch (Visible(name))
            {
                case NSButton b:
                    b.PerformClick(b);
                    break;
                case NSMenuItem m when !m.Enabled:
                    Nib.Print("not enabled: " + name);
                    break;
                case NSMenuItem m:
                    Nib.Send(m.Target, m.Action, m);
                    break;
                case NSToolbarItem t:
                    Nib.Send(t.Target, t.Action, t);
                    break;
                default:
                    throw new ArgumentException(name + " cannot be clicked");
            }
        });

        public static void Type(string name, string text) => On(() =>
        {
            var o = Visible(name);
            if (o is NSSlider s)
            {
                s.DoubleValue = double.Parse(text, CultureInfo.InvariantCulture);
                Nib.Send(s.Target, s.Action, s);
            }
            else if (!((NSTextField)o).Enabled)
                Nib.Print("not enabled: " + name);
            else
                ((NSTextField)o).Edit(text);
        });

        public static void ClickAlertButton(int index) => On(() => (NSAlert.Current ?? throw new InvalidOperationException("no alert")).Click(index));

        public static void PickFolder(string path) => On(() => (NSOpenPanel.Current ?? throw new InvalidOperationException("no open panel")).Pick(path));

        public static void ClickNotification(int index = -1) => On(() =>
        {
            NSObject context;
            lock (GrowlApplicationBridge.Contexts)
                context = GrowlApplicationBridge.Contexts[index < 0 ? GrowlApplicationBridge.Contexts.Count - 1 : index];
            ((GrowlDelegate)GrowlApplicationBridge.WeakDelegate).GrowlNotificationWasClicked(context);
        });

        /// <summary>
        /// The delegate's answer is ignored here, whereas AppKit, on a true answer, goes on with
        /// its own reopen handling, such as bringing back a minimized window.
        /// </summary>
        public static void ClickDockIcon() => On(() =>
            NSApplication.SharedApplication.Delegate.ApplicationShouldHandleReopen(NSApplication.SharedApplication, Nib.Live.OfType<NSWindow>().Any(w => w.visible)));

        public static void Select(string popupName, string title) => On(() =>
        {
            var p = (NSPopUpButton)Visible(popupName);
            if (!p.items.Contains(title))
                throw new ArgumentException(popupName + " has no item " + title);
            p.SetTitle(title);
            Nib.Send(p.Target, p.Action, p);
        });

        /// <summary>
        /// Reloads the table after every row click, which NSTableView does not do on its own.
        /// </summary>
        public static void ClickRow(string tableName, int row) => On(() =>
        {
            var t = (NSTableView)Visible(tableName);
            var c = t.cells[row];
            t.ClickedRow = row;
            Nib.Send(c.Target ?? t.Target, c.Action ?? t.Action, t);
            t.ReloadData();
        });

        public static void CloseWindow(string title) => On(() =>
            (Enumerable.Reverse(Nib.Live).OfType<NSWindow>().Where(w => w.Title == title).OrderBy(w => !w.visible).FirstOrDefault()
                ?? throw new ArgumentException("no window " + title)).PerformClose(null));

        public static NSObject Find(string name)
        {
            NSObject found = null;
            On(() =>
            {
                var all = Enumerable.Reverse(Nib.Live).ToList();
                found = Pick(all.Where(o => o.Name == name)) ?? Pick(all.Where(o => Title(o) == name));
            });
            return found;
        }

        static NSObject Pick(IEnumerable<NSObject> candidates) => candidates.OrderBy(o => !Shown(o)).FirstOrDefault();

        static bool Shown(NSObject o) => o is NSView v ? v.Shown : o is NSWindow w ? w.visible
            : !(o is NSMenuItem m) || m.menu != null && m.menu == NSStatusItem.Last?.Menu;

        static string Title(NSObject o) => o is NSButton b ? b.Title : o is NSMenuItem m ? m.Title : o is NSToolbarItem t ? t.Label : o is NSWindow w ? w.Title : null;

        static NSObject Get(string name) => Find(name) ?? throw new ArgumentException("nothing named " + name);

        static NSObject Visible(string name)
        {
            var o = Get(name);
            return Shown(o) ? o : throw new InvalidOperationException(name + " is not shown");
        }

        static void On(Action a) => NSApplication.Invoke(a, true);

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        internal static void StartConsole()
        {
            var b = new byte[64];
            int n = readlink("/proc/self/fd/0", b, b.Length);
            if (console || n > 0 && Encoding.ASCII.GetString(b, 0, n) == "/dev/null")
                return;
            console = true;
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    Run(line);
            }) { IsBackground = true }.Start();
        }

        static void Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1].Trim() : null;
            var pair = (arg ?? "").Split(new[] { ' ' }, 2);
            string rest = pair.Length > 1 ? pair[1] : "";
            try
            {
                switch (words[0])
                {
                    case "": break;
                    case "click": Click(arg); break;
                    case "type": Type(pair[0], rest); break;
                    case "alert": ClickAlertButton(int.Parse(arg)); break;
                    case "pick": PickFolder(arg); break;
                    case "notification": ClickNotification(arg == null ? -1 : int.Parse(arg)); break;
                    case "dock": ClickDockIcon(); break;
                    case "select": Select(pair[0], rest); break;
                    case "row": ClickRow(pair[0], int.Parse(rest)); break;
                    case "close": CloseWindow(arg); break;
                    case "menu":
                        On(() =>
                        {
                            var m = NSStatusItem.Last.Menu;
                            Nib.Print("menu " + m.Title + ": " + string.Join(" | ", m.items.Select(i => i.Title + (i.Enabled ? "" : " (disabled)"))));
                        });
                        break;
                    case "show":
                        On(() =>
                        {
                            var o = Get(arg);
                            string v = o is NSTextField f ? f.StringValue : o is NSPopUpButton p ? p.TitleOfSelectedItem
                                : o is NSButton b ? b.Title + " (" + b.State + ")" : o is NSTextView t ? t.TextStorage.Value
                                : o is NSSlider s ? s.DoubleValue.ToString(CultureInfo.InvariantCulture) : Title(o);
                            Nib.Print(arg + " = " + v + (o is NSControl c && !c.Enabled ? " (disabled)" : "") + (Shown(o) ? "" : " (not shown)"));
                        });
                        break;
                    case "quit": NSApplication.SharedApplication.Terminate(null); break;
                    default: Nib.Print("unknown command: " + line); break;
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Nib.Print("error: " + e.Message);
            }
        }
    }
}
