using System;
using System.Reflection;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("MainWindow")]
    public class MainWindow : NSWindow
    {
        // The items the window's layout gives the "Need help?" box, in the order
        // MainWindowController.CmbNeedHelp_Activated reads them.
        static readonly string[] arrNeedHelp = new string[]
        {
            "Editing my first record", "Harvesting OAI data", "Merging MARC data sets",
            "Translating Excel data to MARC", "Working with linked data", "Exporting tab-delimited text",
            "Using regular expressions", "Validating MARC records", "Batch processing records", "What's new"
        };

        public MainWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            MainWindowController objController = clsGlobal.global_main_window_object;
            if (objController == null)
                return;
            PropertyInfo objProp = typeof(MainWindowController).GetProperty("cmbNeedHelp", BindingFlags.Instance | BindingFlags.NonPublic);
            NSComboBox cmbNeedHelp = (NSComboBox)objProp.GetValue(objController);
            foreach (string s in arrNeedHelp)
                cmbNeedHelp.Add(new NSString(s));
        }
    }
}
