using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOpenRefineController")]
    public class frmOpenRefineController : NSWindowController
    {
        public void SetRadioValue(NSCellStateValue lExport, NSCellStateValue lImport)
        {
            throw new NotImplementedException();
        }

        public frmOpenRefineController() : base("frmOpenRefine")
        {
        }
    }
}
