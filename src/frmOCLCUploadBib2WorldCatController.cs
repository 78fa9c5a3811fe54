using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCUploadBib2WorldCatController")]
    public class frmOCLCUploadBib2WorldCatController : NSWindowController
    {
        public frmMarcEditorController FrmG { get; set; }

        [Outlet]
        NSTextField txtSource { get; set; }

        [Outlet]
        NSButton ckLocal { get; set; }

        /// <summary>
        /// Fills the source box and sets the checkbox On when bLocal is true, Off otherwise; the
        /// outlets are only bound once the window has loaded.
        /// </summary>
        public void SetWindowOptions(string sOption, bool bLocal)
        {
            txtSource.StringValue = sOption;
            ckLocal.State = bLocal ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public frmOCLCUploadBib2WorldCatController() : base("frmOCLCUploadBib2WorldCat")
        {
        }
    }
}
