// Stands in for Apple's Cocoa bindings (Foundation) so the program can run on Linux.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// The selector is ignored here, unlike Xamarin's ExportAttribute, which keeps it in its
        /// Selector property.
        /// </summary>
        public ExportAttribute(string selector) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class OutletAttribute : Attribute { }

    public class NSObject : IDisposable
    {
        private static long lNextHandle = 0x10000;
        private IntPtr pHandle;

        public NSObject()
        {
            pHandle = NewHandle();
        }

        public NSObject(IntPtr handle)
        {
            pHandle = handle == IntPtr.Zero ? NewHandle() : handle;
        }

        public NSObject(NSCoder coder) : this() { }

        internal static IntPtr NewHandle()
        {
            return new IntPtr(Interlocked.Add(ref lNextHandle, 16));
        }

        public IntPtr Handle { get { return pHandle; } }
        public virtual void AwakeFromNib() { }

        /// <summary>
        /// Empty in this stub, whereas the real NSObject.Dispose releases its reference to the
        /// native object.
        /// </summary>
        public void Dispose() { }

        public void InvokeOnMainThread(Action action)
        {
            MainQueue.Invoke(action, true);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainQueue.Invoke(action, false);
        }

        public static NSObject FromObject(object obj)
        {
            if (obj == null)
                return null;
            if (obj is NSObject)
                return (NSObject)obj;
            return new NSString(obj.ToString());
        }

        public bool IsKindOfClass(ObjCRuntime.Class cls)
        {
            if (cls == null)
                return false;
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                if (t.Name == cls.Name)
                    return true;
                foreach (RegisterAttribute a in t.GetCustomAttributes(typeof(RegisterAttribute), false))
                {
                    if (a.Name == cls.Name)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always returns null without sending the selector, unlike Cocoa, which invokes the method
        /// and returns its result.
        /// </summary>
        public NSObject PerformSelector(ObjCRuntime.Selector sel)
        {
            return null;
        }
    }

    public class NSString : NSObject
    {
        private readonly string sValue;

        public NSString(string str)
        {
            sValue = str ?? "";
        }

        public static explicit operator NSString(string str)
        {
            return str == null ? null : new NSString(str);
        }

        public NSRange LineRangeForRange(NSRange range)
        {
            int iStart = (int)Math.Min(Math.Max(0L, (long)range.Location), sValue.Length);
            int iEnd = (int)Math.Min(Math.Max(iStart, (long)(range.Location + range.Length) - (range.Length > 0 ? 1 : 0)), sValue.Length);
            while (iStart > 0 && sValue[iStart - 1] != '\n' && sValue[iStart - 1] != '\r')
                iStart--;
            while (iEnd < sValue.Length && sValue[iEnd] != '\n' && sValue[iEnd] != '\r')
                iEnd++;
            if (iEnd < sValue.Length)
                iEnd += (sValue[iEnd] == '\r' && iEnd + 1 < sValue.Length && sValue[iEnd + 1] == '\n') ? 2 : 1;
            return new NSRange(iStart, iEnd - iStart);
        }

        public override string ToString()
        {
            return sValue;
        }
    }

    public class NSCoder : NSObject { }
    public class NSNotification : NSObject { }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }
    }

    public class NSValue : NSObject
    {
        private readonly NSRange rValue;

        internal NSValue(NSRange range)
        {
            rValue = range;
        }

        public NSRange RangeValue { get { return rValue; } }
    }

    public class NSArray : NSObject
    {
        private readonly NSObject[] arrItems;

        internal NSArray(params NSObject[] items)
        {
            arrItems = items ?? new NSObject[0];
        }

        public nuint Count { get { return (nuint)arrItems.Length; } }

        public T GetItem<T>(nuint index) where T : NSObject
        {
            return (T)arrItems[(int)index];
        }
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<string, NSObject> dictValues;

        internal NSDictionary(Dictionary<string, NSObject> values)
        {
            dictValues = values;
        }

        public NSObject this[string key]
        {
            get
            {
                NSObject o;
                return key != null && dictValues.TryGetValue(key, out o) ? o : null;
            }
        }
    }

    public enum NSComparisonResult : long
    {
        Ascending = -1,
        Same = 0,
        Descending = 1
    }

    public class NSDate : NSObject
    {
        internal DateTime dtValue;

        public NSDate()
        {
            dtValue = DateTime.UtcNow;
        }

        public NSDate AddSeconds(double seconds)
        {
            NSDate d = new NSDate();
            d.dtValue = dtValue.AddSeconds(seconds);
            return d;
        }

        public NSComparisonResult Compare(NSDate other)
        {
            int i = dtValue.CompareTo(other.dtValue);
            return i < 0 ? NSComparisonResult.Ascending : (i > 0 ? NSComparisonResult.Descending : NSComparisonResult.Same);
        }
    }

    public class NSRunLoop : NSObject
    {
        private static readonly NSRunLoop objCurrent = new NSRunLoop();
        public static NSRunLoop Current { get { return objCurrent; } }

        /// <summary>
        /// Cocoa runs the run loop's input sources until the date, while this stub only drains
        /// MainQueue and sleeps at most 5 ms between passes.
        /// </summary>
        public void RunUntil(NSDate date)
        {
            while (true)
            {
                MainQueue.Drain();
                double dLeft = (date.dtValue - DateTime.UtcNow).TotalMilliseconds;
                if (dLeft <= 0)
                    return;
                Thread.Sleep((int)Math.Min(5, Math.Ceiling(dLeft)));
            }
        }
    }

    public class NSBundle : NSObject
    {
        private static NSBundle objMain;
        private NSDictionary objInfo;

        public static NSBundle MainBundle
        {
            get
            {
                if (objMain == null)
                    objMain = new NSBundle();
                return objMain;
            }
        }

        /// <summary>
        /// A fixed value in this stub, whereas Cocoa reads the identifier from the bundle's
        /// Info.plist.
        /// </summary>
        public string BundleIdentifier { get { return "org.example.marceditor"; } }

        /// <summary>
        /// Built from the entry assembly's version rather than read from Info.plist as Cocoa does,
        /// and only these two keys exist; with no version it gives "1.0" and build "0".
        /// </summary>
        public NSDictionary InfoDictionary
        {
            get
            {
                if (objInfo == null)
                {
                    Assembly a = Assembly.GetEntryAssembly();
                    Version v = a == null ? null : a.GetName().Version;
                    if (v == null)
                        v = new Version(1, 0, 0, 0);
                    Dictionary<string, NSObject> d = new Dictionary<string, NSObject>();
                    d["CFBundleShortVersionString"] = new NSString(v.Major + "." + v.Minor);
                    d["CFBundleVersion"] = new NSString(Math.Max(0, v.Build).ToString());
                    objInfo = new NSDictionary(d);
                }
                return objInfo;
            }
        }

        /// <summary>
        /// Always null here, whereas Cocoa returns the path of the named resource when the bundle
        /// contains it.
        /// </summary>
        public string PathForResource(string name, string ofType)
        {
            return null;
        }
    }

    public class NSUrl : NSObject
    {
        private readonly string sPath;

        public NSUrl(string urlString)
        {
            sPath = urlString ?? "";
            if (sPath.StartsWith("file://"))
                sPath = Uri.UnescapeDataString(sPath.Substring(7));
        }

        public string Path { get { return sPath; } }

        public override string ToString()
        {
            return sPath;
        }
    }

    public class NSUserDefaults : NSObject
    {
        private static readonly NSUserDefaults objStandard = new NSUserDefaults();
        public static NSUserDefaults StandardUserDefaults { get { return objStandard; } }

        /// <summary>
        /// Always null here, unlike Cocoa, which returns the string stored under the key.
        /// </summary>
        public string StringForKey(string defaultName)
        {
            return null;
        }
    }

    public class NSTask : NSObject
    {
        /// <summary>
        /// Starts no process here, unlike Cocoa, which launches the program at path; WaitUntilExit
        /// then returns at once.
        /// </summary>
        public static NSTask LaunchFromPath(string path, string[] arguments)
        {
            return new NSTask();
        }

        public void WaitUntilExit() { }
    }

    // Work handed to the main thread. The main thread is the one running NSApplication.Main or a
    // command loop; with no loop running, work runs on the calling thread.
    internal static class MainQueue
    {
        private static readonly object oLock = new object();
        private static readonly Queue<Action> qWork = new Queue<Action>();
        private static Thread thMain;

        internal static bool Enter()
        {
            lock (oLock)
            {
                if (thMain != null)
                    return false;
                thMain = Thread.CurrentThread;
                return true;
            }
        }

        internal static void Leave()
        {
            lock (oLock)
            {
                thMain = null;
            }
            Drain();
        }

        internal static void Invoke(Action action, bool bWait)
        {
            if (action == null)
                return;
            ManualResetEventSlim evDone = null;
            lock (oLock)
            {
                if (thMain != null && thMain != Thread.CurrentThread)
                {
                    if (bWait)
                    {
                        evDone = new ManualResetEventSlim(false);
                        Action inner = action;
                        action = delegate
                        {
                            try
                            {
                                inner();
                            }
                            finally
                            {
                                evDone.Set();
                            }
                        };
                    }
                    qWork.Enqueue(action);
                    if (!bWait)
                        return;
                }
            }
            if (evDone != null)
                evDone.Wait();
            else
                action();
        }

        internal static void Drain()
        {
            while (true)
            {
                Action a;
                lock (oLock)
                {
                    if (thMain != null && thMain != Thread.CurrentThread)
                        return;
                    if (qWork.Count == 0)
                        return;
                    a = qWork.Dequeue();
                }
                AppKit.Host.Guard(a);
            }
        }
    }
}
