// Stands in for Apple's Cocoa bindings (AppKit controls, menus, text) so the program can run on Linux.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public class NSColor : NSObject
    {
        private readonly CGColor objColor;

        internal NSColor(double r, double g, double b)
        {
            objColor = new CGColor(r, g, b, 1.0);
        }

        public static NSColor FromRgb(int red, int green, int blue)
        {
            return new NSColor(red / 255.0, green / 255.0, blue / 255.0);
        }

        public static NSColor Red { get { return new NSColor(1, 0, 0); } }
        public static NSColor White { get { return new NSColor(1, 1, 1); } }
        public CGColor CGColor { get { return objColor; } }
    }

    public class NSFont : NSObject
    {
        internal string sName;
        internal double dSize;

        public static NSFont FromFontName(string fontName, nfloat fontSize)
        {
            // This always returns a font here, even for a name that does not exist; AppKit returns
            // null when no font of that name is found.
            return new NSFont() { sName = fontName, dSize = (double)fontSize };
        }

        public static NSFont UserFontOfSize(nfloat fontSize)
        {
            // The name is fixed to Helvetica here; AppKit returns the font the user chose as the
            // default for text.
            return new NSFont() { sName = "Helvetica", dSize = (double)fontSize };
        }
    }

    public class NSImage : NSObject { }

    public class NSAppearance : NSObject
    {
        private static readonly NSString sAqua = new NSString("NSAppearanceNameAqua");
        public static NSString NameAqua { get { return sAqua; } }

        public static NSAppearance GetAppearance(NSString name)
        {
            // The name is ignored and a blank appearance is returned; AppKit returns the
            // appearance with that name.
            return new NSAppearance();
        }
    }

    public class NSGraphicsContext : NSObject
    {
        /// <summary>
        /// This is always null here, so drawing code gets no context; in AppKit it is the context
        /// of the drawing under way.
        /// </summary>
        public static NSGraphicsContext CurrentContext { get { return null; } }
        public CGContext CGContext { get { return new CGContext(); } }
    }

    public class NSPasteboard : NSObject
    {
        private static readonly NSPasteboard objGeneral = new NSPasteboard();
        private readonly Dictionary<string, string> dictData = new Dictionary<string, string>();
        public static NSPasteboard GeneralPasteboard { get { return objGeneral; } }

        /// <summary>
        /// This keeps neither the types nor the owner and always returns 1; AppKit's general
        /// pasteboard is shared system-wide and each declaration raises its change count.
        /// </summary>
        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            lock (dictData)
            {
                dictData.Clear();
            }
            return 1;
        }

        public bool SetStringForType(string str, string type)
        {
            lock (dictData)
            {
                dictData[type ?? ""] = str;
            }
            return true;
        }

        public string GetStringForType(string type)
        {
            string s;
            lock (dictData)
            {
                return dictData.TryGetValue(type ?? "", out s) ? s : null;
            }
        }
    }

    public class NSCell : NSObject
    {
        private string sValue = "";
        public NSCellStateValue State { get; set; }

        public string StringValue
        {
            get { return sValue; }
            set { sValue = value ?? ""; }
        }

        public string Title { get; set; }
    }

    public class NSActionCell : NSCell
    {
        public event EventHandler Activated;

        internal void FireActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSButtonCell : NSActionCell { }
    public class NSPopUpButtonCell : NSButtonCell { }
    public class NSTextFieldCell : NSActionCell { }

    public class NSView : NSObject
    {
        public bool Hidden { get; set; }
        public CGRect Frame { get; set; }
        /// <summary>
        /// This is always empty here; AppKit lists the view's child views.
        /// </summary>
        public NSView[] Subviews { get { return new NSView[0]; } }
    }

    public class NSControl : NSView
    {
        private string sValue = "";
        private NSCell objCell;

        public NSControl()
        {
            Enabled = true;
        }

        public event EventHandler Activated;
        public bool Enabled { get; set; }
        public NSFont Font { get; set; }

        public virtual string StringValue
        {
            get { return sValue; }
            set { sValue = value ?? ""; }
        }

        public NSCell Cell
        {
            get
            {
                // A plain NSCell is made here whatever the control; AppKit gives the control's own
                // cell, such as a button cell for a button.
                if (objCell == null)
                    objCell = new NSCell();
                return objCell;
            }
        }

        internal void FireActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSButton : NSControl
    {
        public NSCellStateValue State { get; set; }
        public string Title { get; set; }
    }

    public class NSPopUpButton : NSButton
    {
        internal readonly List<string> lItems = new List<string>();
        internal nint iSelected = -1;

        // A pop-up shows its first item until another is chosen.
        public void AddItems(string[] itemTitles)
        {
            // Titles are appended as given, duplicates included; AppKit removes an existing item
            // with the same title before adding the new one.
            lItems.AddRange(itemTitles);
            if (iSelected < 0 && lItems.Count > 0)
                iSelected = 0;
        }

        public nint IndexOfSelectedItem { get { return iSelected; } }
    }

    public class NSTextField : NSControl
    {
        public event EventHandler Changed;
        public NSColor BackgroundColor { get; set; }
        public NSColor TextColor { get; set; }

        internal void FireChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSComboBox : NSTextField
    {
        internal readonly List<NSObject> lItems = new List<NSObject>();
        private nint iSelected = -1;
        public event EventHandler SelectionChanged;

        public void Add(NSObject item)
        {
            lItems.Add(item);
        }

        public nint Count { get { return lItems.Count; } }

        public void RemoveAll()
        {
            lItems.Clear();
            iSelected = -1;
        }

        public nint SelectedIndex { get { return iSelected; } }
        public NSObject SelectedValue { get { return iSelected >= 0 && iSelected < lItems.Count ? lItems[(int)iSelected] : null; } }

        public void SelectItem(nint index)
        {
            iSelected = index >= 0 && index < lItems.Count ? index : -1;
            if (iSelected >= 0)
                StringValue = lItems[(int)iSelected] == null ? "" : lItems[(int)iSelected].ToString();
        }

        internal void FireSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSMatrix : NSControl { }

    public class NSBox : NSView
    {
        public NSColor FillColor { get; set; }
    }

    public class NSScrollView : NSView
    {
        public bool HasHorizontalScroller { get; set; }
    }

    public class NSTableCellView : NSView { }
    public class NSToolbar : NSObject { }

    public class NSTabViewItem : NSObject
    {
        internal string sLabel;

        public override string ToString()
        {
            return sLabel;
        }
    }

    public class NSTabView : NSView
    {
        internal readonly List<NSTabViewItem> lItems = new List<NSTabViewItem>();
        internal NSTabViewItem objSelected;
        public NSTabViewItem[] Items { get { return lItems.ToArray(); } }

        public void Remove(NSTabViewItem tabViewItem)
        {
            lItems.Remove(tabViewItem);
            if (objSelected == tabViewItem)
                objSelected = lItems.Count > 0 ? lItems[0] : null;
        }

        // The tabs come from the window's layout, which is not loaded here: a page asked for by
        // index is made when it does not exist yet.
        public void SelectAt(nint index)
        {
            // AppKit raises an exception for an index with no tab instead of making one.
            if (index < 0)
                return;
            while (lItems.Count <= index)
                lItems.Add(new NSTabViewItem() { sLabel = lItems.Count.ToString() });
            objSelected = lItems[(int)index];
        }
    }

    public class NSTableColumn : NSObject
    {
        public string Identifier { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView)
        {
            return 0;
        }

        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return null;
        }
    }

    public class NSTableViewDelegate : NSObject { }

    public class NSTableView : NSControl
    {
        private nint iSelected = -1;
        public event EventHandler DoubleClick;
        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public nint RowCount { get { return DataSource == null ? 0 : DataSource.GetRowCount(this); } }
        public nint SelectedRow { get { return iSelected; } }
        public nint SelectedRowCount { get { return iSelected >= 0 ? 1 : 0; } }

        public bool IsRowSelected(nint row)
        {
            return row >= 0 && row == iSelected;
        }

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            // Only one row can be selected here and byExtendingSelection is ignored; in AppKit,
            // true adds the row to the current selection.
            iSelected = row >= 0 && row < RowCount ? row : -1;
        }

        public void ReloadData()
        {
            if (iSelected >= RowCount)
                iSelected = -1;
        }

        internal void FireDoubleClick()
        {
            DoubleClick?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSTextStorage : NSObject { }
    public class NSTextContainer : NSObject { }

    public class NSLayoutManager : NSObject
    {
        public CGRect BoundingRectForGlyphRange(NSRange glyphRange, NSTextContainer container)
        {
            // This is always an empty rectangle here; AppKit measures the glyphs laid out in that
            // range.
            return new CGRect();
        }
    }

    public class NSTextViewDelegate : NSObject
    {
        public virtual void TextDidChange(NSNotification notification) { }
    }

    public class NSText : NSView
    {
        private string sValue = "";
        internal NSRange rSelection;
        internal NSRange rVisible;

        public NSText()
        {
            Editable = true;
            BackgroundColor = NSColor.White;
        }

        public string Value
        {
            get { return sValue; }
            set
            {
                sValue = value ?? "";
                if (rSelection.Location + rSelection.Length > sValue.Length)
                    rSelection = new NSRange(sValue.Length, 0);
            }
        }

        public NSColor BackgroundColor { get; set; }
        public bool Editable { get; set; }
        public NSFont Font { get; set; }
        public void ScrollRangeToVisible(NSRange range) { rVisible = range; }
    }

    public class NSTextView : NSText
    {
        private readonly NSLayoutManager objLayout = new NSLayoutManager();
        private readonly NSTextContainer objContainer = new NSTextContainer();
        private readonly NSTextStorage objStorage = new NSTextStorage();
        public bool AutomaticDashSubstitutionEnabled { get; set; }
        public bool AutomaticDataDetectionEnabled { get; set; }
        public bool AutomaticLinkDetectionEnabled { get; set; }
        public bool AutomaticQuoteSubstitutionEnabled { get; set; }
        public bool AutomaticSpellingCorrectionEnabled { get; set; }
        public bool AutomaticTextReplacementEnabled { get; set; }
        public bool SmartInsertDeleteEnabled { get; set; }
        public NSTextViewDelegate Delegate { get; set; }
        public NSLayoutManager LayoutManager { get { return objLayout; } }
        public NSTextContainer TextContainer { get { return objContainer; } }
        public NSTextStorage TextStorage { get { return objStorage; } }
        public NSArray SelectedRanges { get { return new NSArray(new NSValue(rSelection)); } }

        public void SetSelectedRange(NSRange charRange)
        {
            long lStart = Math.Min(Math.Max(0L, (long)charRange.Location), Value.Length);
            long lLen = Math.Min(Math.Max(0L, (long)charRange.Length), Value.Length - lStart);
            rSelection = new NSRange((nint)lStart, (nint)lLen);
        }
    }

    public class NSMenu : NSObject
    {
        internal readonly List<NSMenuItem> lItems = new List<NSMenuItem>();

        public void AddItem(NSMenuItem newItem)
        {
            lItems.Add(newItem);
            // An item already in another menu is taken over here and also stays in that menu's
            // list; AppKit raises an exception instead.
            newItem.objMenu = this;
        }

        public nint Count { get { return lItems.Count; } }

        public NSMenuItem ItemAt(nint index)
        {
            return index >= 0 && index < lItems.Count ? lItems[(int)index] : null;
        }

        public NSMenuItem[] Items { get { return lItems.ToArray(); } }

        public void RemoveAllItems()
        {
            lItems.Clear();
        }

        public void RemoveItemAt(nint index)
        {
            if (index >= 0 && index < lItems.Count)
                lItems.RemoveAt((int)index);
        }
    }

    public class NSMenuItem : NSObject
    {
        internal NSMenu objMenu;
        public NSMenuItem() : this("") { }

        public NSMenuItem(string title)
        {
            Title = title;
            Enabled = true;
        }

        public event EventHandler Activated;
        public string Title { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; }
        public bool Hidden { get; set; }
        public NSCellStateValue State { get; set; }
        public NSMenu Submenu { get; set; }
        public bool HasSubmenu { get { return Submenu != null; } }

        // An item from the window's layout always sits in a menu; one is made when none was given.
        public NSMenu Menu
        {
            // AppKit gives null for an item that no menu holds.
            get
            {
                if (objMenu == null)
                    new NSMenu().AddItem(this);
                return objMenu;
            }
        }

        internal void FireActivated()
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }
}
