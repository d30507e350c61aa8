// Stand-in for the nib loading of AppKit: reads Resources/<name>.xib, makes its objects, sets outlets and wires actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;
using MonoMac.Foundation;
using MonoMac.Growl;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
    static class Nib
    {
        internal static readonly List<NSObject> Live = new List<NSObject>();
        static readonly string[] attributes = { "title", "stringValue", "hidden", "enabled", "state", "identifier", "label", "minValue", "maxValue", "doubleValue" };
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        internal static void Print(string s)
        {
            Console.Out.WriteLine("[ui] " + s.Replace('\n', ' ').Replace('\r', ' '));
            Console.Out.Flush();
        }

        internal static void Reset()
        {
            Live.Clear();
            NSAlert.Current = null;
            NSOpenPanel.Current = null;
            NSStatusItem.Last = null;
            lock (GrowlApplicationBridge.Contexts)
                GrowlApplicationBridge.Contexts.Clear();
        }

        internal static XDocument Xml(string path)
        {
            using (var r = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                return XDocument.Load(r);
        }

        /// <summary>
        /// Parses the source .xib from Resources at run time, whereas AppKit loads the compiled
        /// .nib that is built from it ahead of time.
        /// </summary>
        internal static void Load(string name, NSObject owner)
        {
            var doc = Xml(NSBundle.Resource(name + ".xib"));
            var ids = new Dictionary<string, NSObject> { ["-2"] = owner, ["-3"] = NSApplication.SharedApplication };
            Make(doc.Root, null, ids);
            foreach (var c in doc.Descendants("connections").Elements())
            {
                if (!ids.TryGetValue((string)c.Parent.Parent.Attribute("id") ?? "", out var source))
                    continue;
                bool outlet = c.Name.LocalName == "outlet";
                string to = (string)c.Attribute(outlet ? "destination" : "target") ?? "";
                ids.TryGetValue(to, out var target);
                // An action whose target is no object made here, such as a First Responder
                // placeholder, is dropped, whereas AppKit keeps the selector with a nil target and
                // sends it along the responder chain.
                if (outlet)
                {
                    Set(source, (string)c.Attribute("property"), target, name);
                    if (target != null && !to.StartsWith("-"))
                        target.Name = target.Name ?? (string)c.Attribute("property");
                }
                else if (target != null)
                {
                    Set(source, "Target", target, name);
                    Set(source, "Action", new Selector((string)c.Attribute("selector")), name);
                }
            }
        }

        static void Make(XElement e, NSObject parent, Dictionary<string, NSObject> ids)
        {
            string id = (string)e.Attribute("id"), n = e.Name.LocalName, cls = (string)e.Attribute("customClass");
            Type t = id == null || id.StartsWith("-") ? null : cls != null ? Registered(cls) : ByElement(n);
            NSObject o = null;
            if (t != null)
            {
                // A class gets a null NSCoder or a zero handle here, while AppKit unarchives each
                // object and passes a real coder to its initWithCoder: constructor.
                var c = t.GetConstructor(new[] { typeof(NSCoder) }) ?? t.GetConstructor(new[] { typeof(IntPtr) });
                o = (NSObject)(c == null ? Activator.CreateInstance(t, true)
                    : Call(c, null, new[] { c.GetParameters()[0].ParameterType == typeof(IntPtr) ? (object)IntPtr.Zero : null }));
                ids[id] = o;
                Live.Add(o);
                // Only the listed attributes reach the objects; AppKit restores every archived
                // setting, such as frames and fonts.
                foreach (var a in e.Attributes().Where(a => attributes.Contains(a.Name.LocalName)))
                {
                    var p = Prop(t, a.Name.LocalName);
                    p?.SetValue(o, Cast(a.Value, p.PropertyType));
                }
                if (o is NSButton b && e.Attribute("type") != null)
                    b.SetButtonType((string)e.Attribute("type") == "radio" ? NSButtonType.Radio : NSButtonType.Switch);

                string key = (string)e.Attribute("key"), box = e.Parent.Name.LocalName;
                if (parent is NSWindow w && key == "contentView")
                    w.ContentView = (NSView)o;
                else if (parent is NSWindow w2 && o is NSToolbar tb)
                    w2.Toolbar = tb;
                else if (parent is NSScrollView s && box != "subviews")
                    s.DocumentView = o;
                else if (box == "subviews")
                {
                    ((NSView)parent).subs.Add((NSView)o);
                    ((NSView)o).sup = (NSView)parent;
                }
                else if (parent is NSMenu m && o is NSMenuItem mi)
                {
                    m.items.Add(mi);
                    mi.menu = m;
                }
                else if (parent is NSTableView tv && o is NSTableColumn col)
                    tv.columns.Add(col);
            }
            foreach (var child in e.Elements())
                Make(child, o ?? parent, ids);
        }

        static Type ByElement(string n)
        {
            var t = n == "customObject" ? typeof(NSObject) : n == "customView" ? typeof(NSView)
                : typeof(Nib).Assembly.GetType("MonoMac.AppKit.NS" + char.ToUpper(n[0]) + n.Substring(1));
            return t != null && typeof(NSObject).IsAssignableFrom(t) ? t : null;
        }

        /// <summary>
        /// An unknown custom class throws here, whereas AppKit logs an unknown-class message and
        /// builds the element's own class instead.
        /// </summary>
        static Type Registered(string name)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == typeof(Nib).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == "MonoMac")))
                .SelectMany(a => a.GetTypes()).Where(t => typeof(NSObject).IsAssignableFrom(t)).ToList();
            return types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? types.FirstOrDefault(t => t.Name == name)
                ?? throw new TypeLoadException("no class registered as " + name);
        }

        static void Set(NSObject o, string property, object value, string nib)
        {
            bool fits(PropertyInfo x) => x != null && (value == null || x.PropertyType.IsInstanceOfType(value));
            var p = Prop(o.GetType(), property);
            if (!fits(p))
                p = Prop(o.GetType(), "Weak" + property);
            if (fits(p))
                p.SetValue(o, value);
            else
                Console.Error.WriteLine("nib " + nib + ": cannot set " + o.GetType().Name + "." + property + " to " + value?.GetType().Name);
        }

        internal static PropertyInfo Prop(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperties(All).FirstOrDefault(x => x.CanWrite && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (p != null)
                    return p;
            }
            return null;
        }

        internal static object Cast(object v, Type t)
        {
            if (v is NSNumber n)
                v = n.v;
            if (v is NSString s)
                v = s.ToString();
            if (v == null || t.IsInstanceOfType(v))
                return v;
            if (t.IsEnum)
                return v is string e ? Enum.Parse(t, e, true) : Enum.ToObject(t, v);
            if (t == typeof(bool) && v is string b)
                return b == "YES";
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        internal static MethodInfo Method(object o, string selector)
        {
            for (var t = o?.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(All).FirstOrDefault(x => x.GetCustomAttributes<ExportAttribute>().Any(a => a.Selector == selector));
                if (m != null)
                    return m;
            }
            return null;
        }

        internal static object Call(MethodBase m, object o, object[] args)
        {
            try
            {
                return m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(o, args.Take(m.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Capture(x.InnerException).Throw();
                throw;
            }
        }

        internal static void Send(NSObject target, Selector action, NSObject sender)
        {
            if (action == null)
                return;
            var m = Method(target, action.Name) ?? throw new InvalidOperationException("no method for " + action.Name + " on " + target?.GetType().Name);
            Call(m, target, new object[] { sender });
        }
    }
}
