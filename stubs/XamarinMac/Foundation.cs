// Headless stand-in for Xamarin.Mac's Foundation: NSObject and the registration attributes, strings, URLs, data,
// index sets, notifications (delivered to [Export] methods by selector), the bundle's resources and localised
// strings, user defaults (kept in memory), process info and a keyed archiver that hands the same object back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Interface)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public ExportAttribute(string selector, ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
        public string Selector { get; set; }
        public ArgumentSemantic ArgumentSemantic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class ProtocolAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class ModelAttribute : Attribute { }

    public class NSObject : IDisposable
    {
        static long lastHandle;

        public NSObject() { Handle = (IntPtr)Interlocked.Increment(ref lastHandle); }
        public NSObject(IntPtr handle) : this() { }
        public NSObject(NSCoder coder) : this() { }

        public IntPtr Handle { get; }

        public virtual void AwakeFromNib() { }
        public virtual void EncodeTo(NSCoder encoder) { }

        // As in AppKit: on the main thread the action runs at once; from another thread it is queued to
        // NSApplication.Main's run loop and the call returns once it has run; with no run loop it runs at once.
        public void InvokeOnMainThread(Action action) => AppKit.NSApplication.Invoke(action);

        // Queued to NSApplication.Main's run loop when it runs; otherwise run at once.
        public void BeginInvokeOnMainThread(Action action) => AppKit.NSApplication.Post(action);

        // Key-value observing: nothing here changes observed keys, so observers are not kept.
        public void AddObserver(NSObject observer, NSString keyPath, NSKeyValueObservingOptions options, IntPtr context) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class NSCoder : NSObject { }

    public class NSDictionary : NSObject { }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string str) { value = str ?? ""; }

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
        public static implicit operator string(NSString str) => str?.value;

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is NSString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class NSUrl : NSObject
    {
        readonly string url;
        readonly string path;

        public NSUrl(string urlString) { url = urlString; }
        NSUrl(string urlString, string filePath) { url = urlString; path = filePath; }

        public static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri, System.IO.Path.GetFullPath(path));

        public string Path => path ?? (Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.AbsolutePath : url);
        public override string ToString() => url;
    }

    public class NSData : NSObject
    {
        readonly byte[] bytes;

        internal NSData(byte[] data, NSObject root = null) { bytes = data ?? new byte[0]; Root = root; }

        internal NSObject Root { get; }
        public byte[] ToArray() => (byte[])bytes.Clone();
    }

    public class NSArray : NSObject
    {
        readonly NSObject[] items;

        NSArray(NSObject[] objects) { items = objects; }

        public T GetItem<T>(nuint index) where T : NSObject => (T)items[(int)index];
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        internal readonly SortedSet<ulong> Indexes = new SortedSet<ulong>();

        public NSIndexSet() { }
        public NSIndexSet(nuint value) { Indexes.Add(value); }
        public NSIndexSet(int value) { Indexes.Add((ulong)value); }

        public nint Count => Indexes.Count;
        public nuint FirstIndex => Indexes.Count == 0 ? unchecked((nuint)long.MaxValue) : (nuint)Indexes.Min;
        public bool Contains(nuint index) => Indexes.Contains(index);

        public IEnumerator<nuint> GetEnumerator() => Indexes.Select(i => (nuint)i).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableIndexSet : NSIndexSet
    {
        public void Add(nuint index) => Indexes.Add(index);
    }

    [Flags]
    public enum NSKeyValueObservingOptions : ulong { New = 1, Old = 2, Initial = 4, Prior = 8 }

    public class NSNotification : NSObject
    {
        NSNotification(string name, NSObject obj) { Name = name; Object = obj; }

        public static NSNotification FromName(string name, NSObject obj) => new NSNotification(name, obj);

        public string Name { get; }
        public NSObject Object { get; }
    }

    // Observers get the notification through the method exported under the selector they registered.
    public class NSNotificationCenter : NSObject
    {
        readonly List<(NSObject observer, string selector, string name, NSObject sender)> observers =
            new List<(NSObject, string, string, NSObject)>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
        {
            lock (observers)
                observers.Add((observer, aSelector.Name, aName, anObject));
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (observers)
                observers.RemoveAll(o => o.observer == observer);
        }

        public void RemoveObserver(NSObject observer, string aName, NSObject anObject)
        {
            lock (observers)
                observers.RemoveAll(o => o.observer == observer && (aName == null || o.name == aName) && (anObject == null || o.sender == anObject));
        }

        public void PostNotificationName(string aName, NSObject anObject)
        {
            var notification = NSNotification.FromName(aName, anObject);
            List<(NSObject observer, string selector, string name, NSObject sender)> targets;
            lock (observers)
                targets = observers.Where(o => (o.name == null || o.name == aName) && (o.sender == null || o.sender == anObject)).ToList();
            foreach (var o in targets)
                Messaging.Send(o.observer, o.selector, notification);
        }
    }

    // The bundle's resources are the "Resources" folder beside the program.
    public class NSBundle : NSObject
    {
        Dictionary<string, string> strings;

        public static NSBundle MainBundle { get; } = new NSBundle();

        string ResourcePath => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        public string PathForResource(string name, string ofType)
        {
            var path = System.IO.Path.Combine(ResourcePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
            return File.Exists(path) ? path : null;
        }

        // From Localizable.strings ("key" = "value"; lines) when the bundle has one; else the value given, or the key.
        public string LocalizedString(string key, string value)
        {
            if (strings == null)
            {
                var table = new[] { "Localizable.strings", "en.lproj/Localizable.strings", "Base.lproj/Localizable.strings" }
                    .Select(f => System.IO.Path.Combine(ResourcePath, f)).FirstOrDefault(File.Exists);
                strings = table == null ? new Dictionary<string, string>() : Regex.Matches(File.ReadAllText(table), "\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;")
                    .Cast<Match>().GroupBy(m => Regex.Unescape(m.Groups[1].Value)).ToDictionary(g => g.Key, g => Regex.Unescape(g.Last().Groups[2].Value));
            }
            return key != null && strings.TryGetValue(key, out string found) ? found : string.IsNullOrEmpty(value) ? key : value;
        }
    }

    public class NSUserDefaults : NSObject
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public string StringForKey(string defaultName)
        {
            lock (values)
                return values.TryGetValue(defaultName, out string value) ? value : null;
        }

        public void SetString(string value, string defaultName)
        {
            lock (values)
                values[defaultName] = value;
        }
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        // The version of the system the program runs on.
        public NSOperatingSystemVersion OperatingSystemVersion
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return new NSOperatingSystemVersion { Major = v.Major, Minor = v.Minor };
            }
        }
    }

    // Archiving stays in this process (pasteboard drags), so the data carries the object itself.
    public class NSKeyedArchiver : NSObject
    {
        public static NSData ArchivedDataWithRootObject(NSObject root) => new NSData(null, root);
    }

    public class NSKeyedUnarchiver : NSObject
    {
        public static NSObject UnarchiveObject(NSData data) => data?.Root;
    }
}
