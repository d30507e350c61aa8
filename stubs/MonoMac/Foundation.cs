// Stand-in for MonoMac.Foundation and MonoMac.ObjCRuntime: plain managed objects, key-value coding and XML plists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MonoMac.AppKit;

namespace MonoMac.ObjCRuntime
{
    public class Class
    {
    }

    public class Selector
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
    }

    public static class Dlfcn
    {
        /// <summary>
        /// Always gives IntPtr.Zero and loads nothing, where the real dlopen returns a handle to
        /// the loaded library.
        /// </summary>
        public static IntPtr dlopen(string path, int mode) => IntPtr.Zero;
    }
}

namespace MonoMac.Foundation
{
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector) { }
    }

    public class OutletAttribute : Attribute
    {
    }

    public class NSObject : IDisposable
    {
        static long handles;
        internal string Name;

        public NSObject() { }
        public NSObject(IntPtr handle) { }
        public NSObject(NSCoder coder) { }

        /// <summary>
        /// A shared counter starting at one, not a native object pointer; the handle and coder
        /// constructors ignore their argument.
        /// </summary>
        public IntPtr Handle { get; } = (IntPtr)Interlocked.Increment(ref handles);

        public void InvokeOnMainThread(Action action) => NSApplication.Invoke(action);

        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            // An unknown key throws ArgumentException here, and ValueForKey below gives null;
            // Cocoa raises NSUndefinedKeyException in both cases.
            var p = Nib.Prop(GetType(), key) ?? throw new ArgumentException("unknown key " + key);
            p.SetValue(this, Nib.Cast(value, p.PropertyType));
        }

        public virtual NSObject ValueForKey(NSString key)
        {
            object v = Nib.Prop(GetType(), key)?.GetValue(this);
            return v as NSObject ?? (v is string s ? new NSString(s) : v == null ? null : new NSNumber(v));
        }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }

    public class NSCoder : NSObject { }

    public class NSNotification : NSObject { }

    public class NSAutoreleasePool : NSObject { }

    public class NSString : NSObject
    {
        readonly string s;
        public NSString(string str) { s = str; }
        public static implicit operator string(NSString str) => str?.s;
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
        /// <summary>
        /// The encoding argument is ignored; the bytes are always read as UTF-8.
        /// </summary>
        public static NSString FromData(NSData data, NSStringEncoding encoding) => new NSString(Encoding.UTF8.GetString(data.bytes));
        public override string ToString() => s;
    }

    public enum NSStringEncoding { UTF8 = 4 }

    public class NSNumber : NSObject
    {
        internal readonly object v;
        internal NSNumber(object value) { v = value; }
        public NSNumber(bool value) { v = value; }
        public NSNumber(int value) { v = value; }
        public NSNumber(long value) { v = value; }
        public int IntValue => Convert.ToInt32(v);
        public string StringValue => Convert.ToString(v, CultureInfo.InvariantCulture);
        public override string ToString() => StringValue;
    }

    public class NSArray : NSObject
    {
        internal NSObject[] a;
    }

    public class NSData : NSObject
    {
        internal readonly byte[] bytes;
        internal NSData(byte[] b) { bytes = b; }

        public static NSData FromFile(string path) => File.Exists(path) ? new NSData(File.ReadAllBytes(path)) : null;

        public static NSData FromUrl(NSUrl url)
        {
            try
            {
                using (var w = new WebClient { Proxy = null })
                    return new NSData(w.DownloadData(url.s));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class NSUrl : NSObject
    {
        internal readonly string s;
        public NSUrl(string urlString) { s = urlString; }
        public string RelativePath => s;
    }

    public class NSDictionary : NSObject
    {
        internal Dictionary<string, NSObject> d = new Dictionary<string, NSObject>();

        public static NSDictionary FromFile(string path) => File.Exists(path) ? Plist.Read(path) : null;

        public override NSObject ValueForKey(NSString key) => d.TryGetValue(key, out var v) ? v : null;

        public bool WriteToFile(string path, bool useAuxiliaryFile)
        {
            try
            {
                // Writes straight to the path with no plist DOCTYPE; useAuxiliaryFile is ignored,
                // so the write is not atomic as it is in Cocoa.
                new XDocument(new XElement("plist", new XAttribute("version", "1.0"), Plist.ToX(this))).Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(string path) { if (File.Exists(path)) d = Plist.Read(path).d; }
        public override void SetValueForKey(NSObject value, NSString key) => d[key] = value;
        public void Remove(NSObject key) => d.Remove(key.ToString());
    }

    static class Plist
    {
        internal static NSDictionary Read(string path) => (NSDictionary)Parse(Nib.Xml(path).Root.Elements().First());

        static NSObject Parse(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "dict":
                    var d = new NSMutableDictionary();
                    foreach (var k in e.Elements("key"))
                        d.d[k.Value] = Parse(k.ElementsAfterSelf().First());
                    return d;
                case "array": return new NSArray { a = e.Elements().Select(Parse).ToArray() };
                case "integer": return new NSNumber(long.Parse(e.Value));
                case "real": return new NSNumber((object)double.Parse(e.Value, CultureInfo.InvariantCulture));
                case "true": case "false": return new NSNumber(e.Name.LocalName == "true");
                case "data": return new NSData(Convert.FromBase64String(e.Value));
                // Elements other than those above, such as date, come back as NSString here; Cocoa
                // would give an NSDate.
                default: return new NSString(e.Value);
            }
        }

        internal static XElement ToX(NSObject o) =>
            o is NSDictionary d ? new XElement("dict", d.d.Select(p => new[] { new XElement("key", p.Key), ToX(p.Value) })) :
            o is NSArray a ? new XElement("array", a.a.Select(ToX)) :
            o is NSData b ? new XElement("data", Convert.ToBase64String(b.bytes)) :
            o is NSNumber n ? (n.v is bool f ? new XElement(f ? "true" : "false") : new XElement(n.v is double ? "real" : "integer", n.StringValue)) :
            new XElement("string", o.ToString());
    }

    public class NSDate : NSObject
    {
        readonly DateTime t = DateTime.UtcNow;
        public static NSDate Now => new NSDate();
        public double SecondsSinceReferenceDate => (t - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo => new NSProcessInfo();
        public string[] Arguments => Environment.GetCommandLineArgs();
    }

    public class NSThread : NSObject
    {
        public static void Start(Action action) => new Thread(() => action()) { IsBackground = true }.Start();
    }

    public class NSTimer : NSObject
    {
        internal DateTime due;
        internal TimeSpan every;
        internal Action act;

        /// <summary>
        /// Every timer joins the one application loop, whatever thread creates it, and
        /// NSApplication.Main clears those made before it starts; Cocoa adds a timer to the
        /// creating thread's run loop.
        /// </summary>
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action action) =>
            NSApplication.Schedule(new NSTimer { due = DateTime.UtcNow + when, every = when, act = action });

        public static NSTimer CreateScheduledTimer(double seconds, Action action) =>
            NSApplication.Schedule(new NSTimer { due = DateTime.UtcNow.AddSeconds(seconds), act = action });

        public void Invalidate() => NSApplication.Unschedule(this);
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle => new NSBundle();

        public string BundlePath => Environment.GetEnvironmentVariable("MONOMAC_BUNDLE_PATH")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../.."));

        public NSDictionary InfoDictionary => NSDictionary.FromFile(BundlePath + "/Contents/Info.plist");

        public string BundleIdentifier => InfoDictionary?.ValueForKey((NSString)"CFBundleIdentifier")?.ToString();

        public string PathForResource(string name, string ofType)
        {
            string p = Resource(name + "." + ofType);
            return File.Exists(p) ? p : null;
        }

        internal static string Resource(string file) => Path.Combine(MainBundle.BundlePath, "Contents/Resources", file);

        public static bool LoadNib(string nibName, NSObject owner)
        {
            Nib.Load(nibName, owner);
            return true;
        }
    }

    public class NSDistributedNotificationCenter : NSObject
    {
        public static NSDistributedNotificationCenter DefaultCenter => new NSDistributedNotificationCenter();
        /// <summary>
        /// Only prints the name; nothing is posted to other processes.
        /// </summary>
        public void PostNotificationName(string str, string obj) => Nib.Print("distributed notification: " + str);
    }

    public class NSAttributedString : NSObject
    {
        public static readonly NSString LinkAttributeName = new NSString("NSLink"), ForegroundColorAttributeName = new NSString("NSColor"),
            UnderlineStyleAttributeName = new NSString("NSUnderline"), ParagraphStyleAttributeName = new NSString("NSParagraphStyle");

        public NSAttributedString(string str) { Value = str; }
        public string Value { get; internal set; }
        public int Length => Value.Length;
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str) { }
        public void BeginEditing() { }
        public void EndEditing() { }
        /// <summary>
        /// Attributes are dropped and NSRange keeps nothing, so text has no links, colors or styles
        /// here.
        /// </summary>
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) { }
    }

    public struct NSRange
    {
        public NSRange(int start, int len) { }
    }
}
