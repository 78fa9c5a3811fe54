// Stands in for Apple's Cocoa bindings (AppKit application, run loop) so the program can run on Linux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Foundation;

namespace AppKit
{
    public enum NSApplicationActivationOptions : ulong
    {
        ActivateIgnoringOtherWindows = 2
    }

    public class NSRunningApplication : NSObject
    {
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            // This stub always returns an empty array, whatever the bundle identifier; AppKit
            // lists the running applications that carry that identifier.
            return new NSRunningApplication[0];
        }

        /// <summary>
        /// This is never set here, so it is always null; AppKit reports when the application was
        /// launched.
        /// </summary>
        public NSDate LaunchDate { get; private set; }

        public bool Activate(NSApplicationActivationOptions options)
        {
            // This does nothing here and always reports success; in AppKit it brings that
            // application to the front.
            return true;
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }

        public virtual bool OpenFile(NSApplication sender, string filename)
        {
            return false;
        }

        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            return true;
        }
    }

    public class NSApplication : NSObject
    {
        private static readonly NSApplication objShared = new NSApplication();
        public static NSApplication SharedApplication { get { return objShared; } }
        /// <summary>
        /// This does nothing in this stub; the real binding must be called first to set up its
        /// bridge to the Objective-C runtime.
        /// </summary>
        public static void Init() { }

        /// <summary>
        /// AppKit's main loop loads the main interface and runs on Cocoa events; this stub does
        /// neither. It finds the class registered as AppDelegate, fills its empty outlets with new
        /// instances, and calls WillFinishLaunching and then DidFinishLaunching. It passes each
        /// argument that names an existing file and does not start with a dash to OpenFile. It then
        /// reads commands from standard input until quit, Terminate or the end of input. An error
        /// thrown by the delegate is printed and does not end the program.
        /// </summary>
        public static void Main(string[] args)
        {
            bool bOwner = MainQueue.Enter();
            try
            {
                Host.Reset();
                Type t = Host.FindRegistered("AppDelegate", typeof(NSApplicationDelegate));
                if (t != null)
                {
                    Host.objDelegate = (NSApplicationDelegate)Activator.CreateInstance(t, true);
                    Host.FillOutlets(Host.objDelegate);
                    Host.Guard(delegate { Host.objDelegate.WillFinishLaunching(new NSNotification()); });
                    Host.Guard(delegate { Host.objDelegate.DidFinishLaunching(new NSNotification()); });
                    foreach (string sArg in args ?? new string[0])
                    {
                        if (!string.IsNullOrEmpty(sArg) && !sArg.StartsWith("-") && File.Exists(sArg))
                            Host.Guard(delegate { Host.objDelegate.OpenFile(objShared, Path.GetFullPath(sArg)); });
                    }
                }
                else
                    Console.Out.WriteLine("error: no AppDelegate");
                Host.RunLoop(null);
            }
            finally
            {
                if (bOwner)
                    MainQueue.Leave();
            }
        }

        /// <summary>
        /// The appearance is ignored here; AppKit applies it to the application's windows.
        /// </summary>
        public void SetAppearance(NSAppearance appearance) { }

        /// <summary>
        /// Here the modal loop reads commands like the main loop. It also ends when its window is
        /// no longer visible, when Terminate is called or when input runs out, and then returns
        /// -1001 unless StopModal set -1000. In AppKit, closing the window alone does not end a
        /// modal session.
        /// </summary>
        public nint RunModalForWindow(NSWindow theWindow)
        {
            Host.ModalFrame f = new Host.ModalFrame() { objWindow = theWindow };
            Host.lModal.Add(f);
            try
            {
                theWindow.MakeKeyAndOrderFront(this);
                Host.RunLoop(f);
            }
            finally
            {
                Host.lModal.Remove(f);
            }
            return f.iCode;
        }

        public void StopModal()
        {
            if (Host.lModal.Count > 0)
            {
                Host.ModalFrame f = Host.lModal[Host.lModal.Count - 1];
                f.bDone = true;
                f.iCode = -1000;
            }
        }

        public void Terminate(NSObject sender)
        {
            // This only sets a flag that ends the command loops, so Main returns normally and the
            // delegate is never asked first; AppKit's terminate asks the delegate whether to quit
            // and then exits the process without returning.
            Host.bQuit = true;
        }
    }

    // The host's side: open windows, pending answers for alerts and panels, and the command loop
    // read from standard input.
    internal static class Host
    {
        internal class ModalFrame
        {
            internal NSWindow objWindow;
            internal bool bDone;
            internal nint iCode = -1001;
        }

        internal static readonly List<ModalFrame> lModal = new List<ModalFrame>();
        private static readonly List<NSWindow> lOpen = new List<NSWindow>();
        private static NSWindow objKey;
        internal static NSApplicationDelegate objDelegate;
        internal static bool bQuit;
        private static int iDepth;
        private static int iAnswer;
        private static readonly Queue<string> qFiles = new Queue<string>();
        private static Task<string> tRead;

        // A start begins with no window open and no answer pending.
        internal static void Reset()
        {
            lock (lOpen)
            {
                lOpen.Clear();
                objKey = null;
            }
            iAnswer = 0;
            qFiles.Clear();
        }

        internal static void OpenWindow(NSWindow w)
        {
            lock (lOpen)
            {
                if (!lOpen.Contains(w))
                    lOpen.Add(w);
                objKey = w;
                w.bVisible = true;
            }
        }

        internal static void RemoveWindow(NSWindow w)
        {
            lock (lOpen)
            {
                lOpen.Remove(w);
                w.bVisible = false;
                if (objKey == w)
                    objKey = lOpen.Count > 0 ? lOpen[lOpen.Count - 1] : null;
            }
        }

        internal static int TakeAnswer()
        {
            int i = iAnswer;
            iAnswer = 0;
            return i;
        }

        internal static string TakeFile()
        {
            return qFiles.Count > 0 ? qFiles.Dequeue() : null;
        }

        internal static Type FindRegistered(string sName, Type tBase)
        {
            List<Assembly> lAsm = new List<Assembly>();
            if (Assembly.GetEntryAssembly() != null)
                lAsm.Add(Assembly.GetEntryAssembly());
            lock (ObjCRuntime.Runtime.lAssemblies)
            {
                lAsm.AddRange(ObjCRuntime.Runtime.lAssemblies);
            }
            lAsm.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            string sCocoa = typeof(NSObject).Assembly.GetName().Name;
            foreach (Assembly a in lAsm)
            {
                if (a.IsDynamic || !Array.Exists(a.GetReferencedAssemblies(), delegate (AssemblyName n) { return n.Name == sCocoa; }))
                    continue;
                Type[] arrTypes;
                try
                {
                    arrTypes = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    arrTypes = e.Types;
                }
                catch
                {
                    continue;
                }
                foreach (Type t in arrTypes)
                {
                    if (t == null || !tBase.IsAssignableFrom(t) || t.IsAbstract)
                        continue;
                    foreach (RegisterAttribute r in t.GetCustomAttributes(typeof(RegisterAttribute), false))
                    {
                        if (r.Name == sName)
                            return t;
                    }
                }
            }
            return null;
        }

        internal static List<PropertyInfo> Outlets(object o)
        {
            List<PropertyInfo> lProps = new List<PropertyInfo>();
            HashSet<string> hsSeen = new HashSet<string>();
            for (Type t = o.GetType(); t != null && t.Assembly != typeof(NSObject).Assembly; t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (p.IsDefined(typeof(OutletAttribute), false) && p.GetIndexParameters().Length == 0 && hsSeen.Add(p.Name))
                        lProps.Add(p);
                }
            }
            return lProps;
        }

        internal static void FillOutlets(object o)
        {
            foreach (PropertyInfo p in Outlets(o))
            {
                try
                {
                    if (p.CanWrite && p.CanRead && p.GetValue(o) == null)
                        p.SetValue(o, Activator.CreateInstance(p.PropertyType, true));
                }
                catch
                {
                }
            }
        }

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Console.Out.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static string ReadCommand(ModalFrame f)
        {
            if (tRead == null)
                tRead = Task.Factory.StartNew(delegate { return Console.In.ReadLine(); }, TaskCreationOptions.LongRunning);
            while (!tRead.Wait(20))
            {
                MainQueue.Drain();
                if (bQuit || (f != null && (f.bDone || !f.objWindow.bVisible)))
                    return null;
            }
            string s = tRead.Result;
            tRead = null;
            if (s == null && f != null)
                f.iCode = -1001;
            return s;
        }

        internal static void RunLoop(ModalFrame f)
        {
            bool bOwner = MainQueue.Enter();
            if (iDepth == 0)
                bQuit = false;
            iDepth++;
            try
            {
                while (true)
                {
                    MainQueue.Drain();
                    if (bQuit || (f != null && (f.bDone || !f.objWindow.bVisible)))
                        break;
                    string sLine = ReadCommand(f);
                    if (sLine == null)
                    {
                        if (tRead == null && f == null)
                            bQuit = true;
                        if (tRead == null)
                            break;
                        continue;
                    }
                    Guard(delegate { Execute(sLine.Trim()); });
                }
            }
            finally
            {
                iDepth--;
                if (bOwner)
                    MainQueue.Leave();
            }
        }

        private static NSWindow[] OpenWindows(out NSWindow objKeyWindow)
        {
            lock (lOpen)
            {
                objKeyWindow = objKey;
                return lOpen.ToArray();
            }
        }

        private static void Execute(string sLine)
        {
            if (sLine.Length == 0 || sLine.StartsWith("#"))
                return;
            int iSpace = sLine.IndexOf(' ');
            string sCmd = iSpace < 0 ? sLine : sLine.Substring(0, iSpace);
            string sRest = iSpace < 0 ? "" : sLine.Substring(iSpace + 1).Trim();
            NSWindow objKeyWindow;
            NSWindow[] arrOpen = OpenWindows(out objKeyWindow);
            switch (sCmd)
            {
                case "quit":
                    bQuit = true;
                    return;
                case "windows":
                    for (int i = 0; i < arrOpen.Length; i++)
                    {
                        NSWindow w = arrOpen[i];
                        Console.Out.WriteLine((i + 1) + (w == objKeyWindow ? "*" : " ") + " " + w.GetType().Name + " "
                            + (w.objController == null ? "-" : w.objController.GetType().Name) + " " + w.Title);
                    }
                    return;
                case "focus":
                    int iWin;
                    if (int.TryParse(sRest, out iWin) && iWin >= 1 && iWin <= arrOpen.Length)
                        OpenWindow(arrOpen[iWin - 1]);
                    else
                        Console.Out.WriteLine("error: no window " + sRest);
                    return;
                case "show":
                    Show(objKeyWindow);
                    return;
                case "file":
                    qFiles.Enqueue(sRest.Length == 0 ? null : sRest);
                    return;
                case "answer":
                    if (!int.TryParse(sRest, out iAnswer) || iAnswer < 1)
                    {
                        iAnswer = 0;
                        Console.Out.WriteLine("error: answer needs a button number");
                    }
                    return;
                case "close":
                    if (objKeyWindow == null)
                        Console.Out.WriteLine("error: no window");
                    else
                        objKeyWindow.PerformClose(objKeyWindow);
                    return;
            }
            string sName = sRest;
            string sArg = "";
            iSpace = sRest.IndexOf(' ');
            if (iSpace >= 0)
            {
                sName = sRest.Substring(0, iSpace);
                sArg = sRest.Substring(iSpace + 1);
            }
            if (sCmd != "click" && sCmd != "set" && sCmd != "pick" && sCmd != "check")
            {
                Console.Out.WriteLine("error: unknown command " + sCmd);
                return;
            }
            object o = FindOutlet(sName, objKeyWindow, arrOpen);
            if (o == null && sCmd == "click")
                o = FindMenuItem(sRest, objKeyWindow, arrOpen);
            if (o == null)
            {
                Console.Out.WriteLine("error: no outlet " + sName);
                return;
            }
            switch (sCmd)
            {
                case "click":
                    Click(sName, o);
                    break;
                case "set":
                    SetText(sName, o, sArg.Replace("\\n", "\n"));
                    break;
                case "pick":
                    Pick(sName, o, sArg.Trim());
                    break;
                case "check":
                    Check(sName, o, sArg.Trim());
                    break;
            }
        }

        // The holders of a window's outlets: its controller, then the window.
        private static List<object> WindowOwners(NSWindow w)
        {
            List<object> lOwners = new List<object>();
            if (w != null && w.objController != null)
                lOwners.Add(w.objController);
            if (w != null)
                lOwners.Add(w);
            return lOwners;
        }

        private static object FindOutlet(string sName, NSWindow objKeyWindow, NSWindow[] arrOpen)
        {
            foreach (object objOwner in WindowOwners(objKeyWindow))
            {
                foreach (PropertyInfo p in Outlets(objOwner))
                {
                    if (p.Name == sName)
                        return p.GetValue(objOwner);
                }
            }
            foreach (object objOwner in MenuOwners(arrOpen))
            {
                foreach (PropertyInfo p in Outlets(objOwner))
                {
                    if (p.Name == sName && typeof(NSMenuItem).IsAssignableFrom(p.PropertyType))
                        return p.GetValue(objOwner);
                }
            }
            return null;
        }

        // The holders of menu items: the application delegate and the open windows' controllers.
        private static List<object> MenuOwners(NSWindow[] arrOpen)
        {
            List<object> lOwners = new List<object>();
            if (objDelegate != null)
                lOwners.Add(objDelegate);
            foreach (NSWindow w in arrOpen)
            {
                if (w.objController != null)
                    lOwners.Add(w.objController);
            }
            return lOwners;
        }

        // A menu item the program added at run time has no outlet: it is found by its title in the
        // menus that hold the outlets' items, the key window's first.
        private static NSMenuItem FindMenuItem(string sTitle, NSWindow objKeyWindow, NSWindow[] arrOpen)
        {
            List<object> lOwners = MenuOwners(arrOpen);
            if (objKeyWindow != null && objKeyWindow.objController != null)
                lOwners.Insert(0, objKeyWindow.objController);
            foreach (object objOwner in lOwners)
            {
                foreach (PropertyInfo p in Outlets(objOwner))
                {
                    object objValue = p.GetValue(objOwner);
                    NSMenuItem objItem = objValue as NSMenuItem;
                    NSMenuItem objFound = FindInMenu(objItem == null ? objValue as NSMenu : objItem.objMenu, sTitle);
                    if (objFound == null && objItem != null)
                        objFound = FindInMenu(objItem.Submenu, sTitle);
                    if (objFound != null)
                        return objFound;
                }
            }
            return null;
        }

        private static NSMenuItem FindInMenu(NSMenu objMenu, string sTitle)
        {
            if (objMenu == null)
                return null;
            foreach (NSMenuItem objItem in objMenu.lItems)
            {
                if (objItem.Title == sTitle)
                    return objItem;
                NSMenuItem objFound = FindInMenu(objItem.Submenu, sTitle);
                if (objFound != null)
                    return objFound;
            }
            return null;
        }

        private static void Click(string sName, object o)
        {
            if ((o is NSControl && !((NSControl)o).Enabled) || (o is NSMenuItem && !((NSMenuItem)o).Enabled))
                Console.Out.WriteLine("error: " + sName + " is disabled");
            else if (o is NSMenuItem)
                ((NSMenuItem)o).FireActivated();
            else if (o is NSActionCell)
                ((NSActionCell)o).FireActivated();
            else if (o is NSControl)
            {
                ((NSControl)o).FireActivated();
                if (o is NSTableView)
                    ((NSTableView)o).FireDoubleClick();
            }
            else
                Console.Out.WriteLine("error: " + sName + " cannot be clicked");
        }

        private static void SetText(string sName, object o, string sText)
        {
            if (o is NSText)
            {
                ((NSText)o).Value = sText;
                NSTextView tv = o as NSTextView;
                if (tv != null && tv.Delegate != null)
                    tv.Delegate.TextDidChange(new NSNotification());
            }
            else if (o is NSControl)
            {
                ((NSControl)o).StringValue = sText;
                if (o is NSTextField)
                    ((NSTextField)o).FireChanged();
            }
            else if (o is NSCell)
                ((NSCell)o).StringValue = sText;
            else
                Console.Out.WriteLine("error: " + sName + " holds no text");
        }

        private static List<string> Titles<T>(List<T> lItems)
        {
            return lItems.ConvertAll(delegate (T x) { return x == null ? "" : (x is NSMenuItem ? (x as NSMenuItem).Title : x.ToString()); });
        }

        private static void Pick(string sName, object o, string sItem)
        {
            // In a text view the item is a piece of its text, which gets selected.
            if (o is NSTextView)
            {
                int iAt = ((NSTextView)o).Value.IndexOf(sItem);
                if (iAt < 0)
                    Console.Out.WriteLine("error: " + sName + " has no text " + sItem);
                else
                    ((NSTextView)o).SetSelectedRange(new NSRange(iAt, sItem.Length));
                return;
            }
            List<string> lTitles = null;
            if (o is NSComboBox)
                lTitles = Titles(((NSComboBox)o).lItems);
            else if (o is NSPopUpButton)
                lTitles = ((NSPopUpButton)o).lItems;
            else if (o is NSTabView)
                lTitles = Titles(((NSTabView)o).lItems);
            else if (o is NSTableView)
                lTitles = Rows((NSTableView)o).ConvertAll(delegate (string[] r) { return r.Length > 0 ? r[0] : ""; });
            else if (o is NSMenu)
                lTitles = Titles(((NSMenu)o).lItems);
            if (lTitles == null)
            {
                Console.Out.WriteLine("error: " + sName + " has no items");
                return;
            }
            int i = lTitles.IndexOf(sItem);
            if (i < 0 && (!int.TryParse(sItem, out i) || i < 0 || i >= lTitles.Count))
            {
                Console.Out.WriteLine("error: " + sName + " has no item " + sItem);
                return;
            }
            if (o is NSComboBox)
            {
                ((NSComboBox)o).SelectItem(i);
                ((NSComboBox)o).FireSelectionChanged();
                ((NSComboBox)o).FireActivated();
            }
            else if (o is NSPopUpButton)
            {
                ((NSPopUpButton)o).iSelected = i;
                ((NSPopUpButton)o).FireActivated();
            }
            else if (o is NSTabView)
                ((NSTabView)o).SelectAt(i);
            else if (o is NSMenu)
                ((NSMenu)o).lItems[i].FireActivated();
            else
            {
                ((NSTableView)o).SelectRow(i, false);
                ((NSTableView)o).FireActivated();
            }
        }

        private static void Check(string sName, object o, string sState)
        {
            if (sState != "on" && sState != "off")
            {
                Console.Out.WriteLine("error: check needs on or off");
                return;
            }
            NSCellStateValue v = sState == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
            if (o is NSButton)
            {
                if (!((NSButton)o).Enabled)
                {
                    Console.Out.WriteLine("error: " + sName + " is disabled");
                    return;
                }
                ((NSButton)o).State = v;
                ((NSButton)o).FireActivated();
            }
            else if (o is NSButtonCell)
            {
                ((NSButtonCell)o).State = v;
                ((NSButtonCell)o).FireActivated();
            }
            else
                Console.Out.WriteLine("error: " + sName + " is not a button");
        }

        private static List<string[]> Rows(NSTableView tv)
        {
            List<string[]> lRows = new List<string[]>();
            if (tv.DataSource == null)
                return lRows;
            long lCount = tv.DataSource.GetRowCount(tv);
            for (long r = 0; r < lCount; r++)
            {
                List<string> lCells = new List<string>();
                for (int c = 0; c < 10; c++)
                {
                    NSObject v = tv.DataSource.GetObjectValue(tv, new NSTableColumn() { Identifier = c.ToString() }, (nint)r);
                    if (v == null)
                        break;
                    lCells.Add(v.ToString());
                }
                lRows.Add(lCells.ToArray());
            }
            return lRows;
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n") + "\"";
        }

        private static string OnOff(NSCellStateValue v)
        {
            return v == NSCellStateValue.On ? "on" : (v == NSCellStateValue.Off ? "off" : "mixed");
        }

        private static string Describe(object o)
        {
            if (o == null)
                return "(none)";
            string sFlags = "";
            if (o is NSView && ((NSView)o).Hidden)
                sFlags += " hidden";
            if (o is NSControl && !((NSControl)o).Enabled)
                sFlags += " disabled";
            if (o is NSText && !((NSText)o).Editable)
                sFlags += " read-only";
            if (o is NSComboBox)
            {
                NSComboBox c = (NSComboBox)o;
                return Quote(c.StringValue) + " items [" + string.Join(" | ", Titles(c.lItems))
                    + "] selected " + c.SelectedIndex + sFlags;
            }
            if (o is NSPopUpButton)
            {
                NSPopUpButton pop = (NSPopUpButton)o;
                return "items [" + string.Join(" | ", pop.lItems) + "] selected " + pop.iSelected + sFlags;
            }
            if (o is NSButton)
                return Quote(((NSButton)o).Title) + " " + OnOff(((NSButton)o).State) + sFlags;
            if (o is NSTableView)
            {
                NSTableView tv = (NSTableView)o;
                List<string[]> lRows = Rows(tv);
                string s = lRows.Count + " rows, selected " + tv.SelectedRow + sFlags;
                for (int r = 0; r < lRows.Count; r++)
                    s += "\n  [" + r + "] " + string.Join(" | ", lRows[r]);
                return s;
            }
            if (o is NSControl)
                return Quote(((NSControl)o).StringValue) + sFlags;
            if (o is NSText)
            {
                string s = sFlags.Trim();
                if (((NSText)o).rVisible.Length > 0)
                    s = (s + " scrolled to " + ((NSText)o).rVisible.Location).Trim();
                if (((NSText)o).Value.Length == 0)
                    return (s + " \"\"").Trim();
                foreach (string sText in ((NSText)o).Value.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
                    s += "\n  | " + sText;
                return s;
            }
            if (o is NSTabView)
            {
                NSTabView tab = (NSTabView)o;
                return "tabs [" + string.Join(" | ", Titles(tab.lItems)) + "] selected "
                    + tab.lItems.IndexOf(tab.objSelected) + sFlags;
            }
            if (o is NSMenuItem)
            {
                NSMenuItem mi = (NSMenuItem)o;
                return Quote(mi.Title) + " " + OnOff(mi.State) + (mi.Enabled ? "" : " disabled") + (mi.Hidden ? " hidden" : "")
                    + (mi.HasSubmenu ? " submenu [" + string.Join(" | ", Titles(mi.Submenu.lItems)) + "]" : "");
            }
            if (o is NSMenu)
                return "[" + string.Join(" | ", Titles(((NSMenu)o).lItems)) + "]";
            if (o is NSButtonCell)
                return Quote(((NSCell)o).Title) + " " + OnOff(((NSCell)o).State);
            if (o is NSCell)
                return Quote(((NSCell)o).Title ?? ((NSCell)o).StringValue);
            return sFlags.Trim();
        }

        private static void Show(NSWindow w)
        {
            if (w == null)
            {
                Console.Out.WriteLine("error: no window");
                return;
            }
            Console.Out.WriteLine("window: " + w.GetType().Name + " " + Quote(w.Title));
            foreach (object objOwner in WindowOwners(w))
            {
                foreach (PropertyInfo p in Outlets(objOwner))
                {
                    object v = p.GetValue(objOwner);
                    Console.Out.WriteLine(p.Name + " (" + (v == null ? p.PropertyType.Name : v.GetType().Name) + "): " + Describe(v));
                }
            }
        }
    }
}
