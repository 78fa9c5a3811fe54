using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCUpdateHoldingsController")]
    public class frmOCLCUpdateHoldingsController : NSWindowController
    {
        public frmMarcEditorController FrmG { get; set; }

        public void SetWindowOptions(string sOption)
        {
            throw new NotImplementedException();
        }

        public frmOCLCUpdateHoldingsController() : base("frmOCLCUpdateHoldings")
        {
        }
    }
}
