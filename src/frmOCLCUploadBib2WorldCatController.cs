using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCUploadBib2WorldCatController")]
    public class frmOCLCUploadBib2WorldCatController : NSWindowController
    {
        public frmMarcEditorController FrmG { get; set; }

        public void SetWindowOptions(string sOption, bool bLocal)
        {
            throw new NotImplementedException();
        }

        public frmOCLCUploadBib2WorldCatController() : base("frmOCLCUploadBib2WorldCat")
        {
        }
    }
}
