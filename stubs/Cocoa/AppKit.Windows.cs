// Stands in for Apple's Cocoa bindings (AppKit windows, panels, alerts) so the program can run on Linux.
using System;
using System.Collections.Generic;
using System.Reflection;
using Foundation;

namespace AppKit
{
    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender)
        {
            return true;
        }

        public virtual void WillClose(NSNotification notification) { }
    }

    public class NSWindow : NSObject
    {
        internal NSWindowController objController;
        internal bool bVisible;
        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSWindow(NSCoder coder) : base(coder) { }
        public string Title { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSWindowDelegate Delegate { get; set; }
        public event EventHandler WillClose;

        public bool IsVisible
        {
            get { return bVisible; }
            set
            {
                if (value)
                    Host.OpenWindow(this);
                else
                    Host.RemoveWindow(this);
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas Cocoa's Center moves the window to the middle of the
        /// screen.
        /// </summary>
        public void Center() { }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            Host.OpenWindow(this);
        }

        public virtual void Close()
        {
            bool bWasOpen = bVisible;
            Host.RemoveWindow(this);
            if (bWasOpen && Delegate != null)
                Delegate.WillClose(new NSNotification());
            if (bWasOpen && WillClose != null)
                WillClose(this, EventArgs.Empty);
        }

        public void PerformClose(NSObject sender)
        {
            if (Delegate != null && !Delegate.WindowShouldClose(this))
                return;
            Close();
        }
    }

    public class NSPanel : NSWindow { }

    public class NSWindowController : NSObject
    {
        private static readonly Dictionary<string, Type> dictWindowTypes = new Dictionary<string, Type>();
        private readonly string sNibName;
        private NSWindow objWindow;
        private bool bLoading;

        public NSWindowController(string windowNibName)
        {
            sNibName = windowNibName;
        }

        public NSWindowController(IntPtr handle) : base(handle)
        {
            sNibName = NibFromClass();
        }

        [Export("initWithCoder:")]
        public NSWindowController(NSCoder coder) : base(coder)
        {
            sNibName = NibFromClass();
        }

        private string NibFromClass()
        {
            string s = GetType().Name;
            return s.EndsWith("Controller") ? s.Substring(0, s.Length - "Controller".Length) : s;
        }

        public NSWindow Window
        {
            get
            {
                if (objWindow == null && !bLoading)
                    LoadWindow();
                return objWindow;
            }
            set
            {
                objWindow = value;
                if (value != null)
                    value.objController = this;
            }
        }

        // What the layout loader does: make the window, fill the outlets, wake everything up.
        public virtual void LoadWindow()
        {
            if (objWindow != null || bLoading)
                return;
            bLoading = true;
            try
            {
                NSWindow w = null;
                Type t = FindWindowType(sNibName);
                if (t != null)
                {
                    ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr) }, null);
                    if (ci != null)
                        w = (NSWindow)ci.Invoke(new object[] { NSObject.NewHandle() });
                    else
                        w = (NSWindow)Activator.CreateInstance(t, true);
                }
                if (w == null)
                    w = new NSWindow();
                if (w.Title == null)
                    w.Title = sNibName;
                Window = w;
                Host.FillOutlets(this);
                Host.FillOutlets(w);
                w.AwakeFromNib();
                AwakeFromNib();
                WindowDidLoad();
            }
            finally
            {
                bLoading = false;
            }
        }

        public virtual void WindowDidLoad() { }

        public virtual void ShowWindow(NSObject sender)
        {
            NSWindow w = Window;
            if (w != null)
                w.MakeKeyAndOrderFront(sender);
        }

        public virtual void Close()
        {
            if (objWindow != null)
                objWindow.Close();
        }

        private static Type FindWindowType(string sName)
        {
            if (string.IsNullOrEmpty(sName))
                return null;
            lock (dictWindowTypes)
            {
                Type t;
                if (dictWindowTypes.TryGetValue(sName, out t))
                    return t;
                t = Host.FindRegistered(sName, typeof(NSWindow));
                dictWindowTypes[sName] = t;
                return t;
            }
        }
    }

    public enum NSAlertStyle : ulong
    {
        Informational = 1
    }

    public class NSAlert : NSObject
    {
        private readonly NSPanel objWindow = new NSPanel();
        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; }
        public NSPanel Window { get { return objWindow; } }

        /// <summary>
        /// Returns a new button that is never added to the alert, unlike Cocoa, where AddButton
        /// puts the button on the alert and its position sets the response the alert returns.
        /// </summary>
        public NSButton AddButton(string title)
        {
            return new NSButton() { Title = title };
        }

        /// <summary>
        /// Shows no sheet, unlike Cocoa: it prints the message and builds the response from
        /// Host.TakeAnswer, so an answer of 1 or less gives 1000 (the first-button response in
        /// Cocoa) and an answer of 3 gives 1002.
        /// </summary>
        public nint RunSheetModal(NSWindow window)
        {
            Console.Out.WriteLine("alert: " + objWindow.Title + ": " + MessageText);
            return 1000 + Math.Max(0, Host.TakeAnswer() - 1);
        }
    }

    public class NSSavePanel : NSPanel
    {
        internal NSUrl[] arrUrls = new NSUrl[0];
        public string[] AllowedFileTypes { get; set; }
        public bool AllowsOtherFileTypes { get; set; }
        public bool CanCreateDirectories { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public bool ExtensionHidden { get; set; }
        public string NameFieldStringValue { get; set; }
        public NSUrl Url { get { return arrUrls.Length > 0 ? arrUrls[0] : null; } }

        /// <summary>
        /// Shows no panel, unlike Cocoa: the path comes from Host.TakeFile, a null path counts as
        /// cancel and returns 0, and any other path returns 1, the values Cocoa uses for cancel and
        /// OK.
        /// </summary>
        public nint RunModal()
        {
            string sPath = Host.TakeFile();
            Console.Out.WriteLine("panel: " + Title + " -> " + (sPath ?? "cancel"));
            arrUrls = sPath == null ? new NSUrl[0] : new NSUrl[] { new NSUrl(sPath) };
            return sPath == null ? 0 : 1;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public bool AllowsMultipleSelection { get; set; }
        public bool CanChooseDirectories { get; set; }
        public bool CanChooseFiles { get; set; }
        public NSUrl[] Urls { get { return arrUrls; } }
    }
}
