/*
 * Loads its window from the frmOCLCUpdateHoldings nib, holds an editor reference in FrmG, and lets
 * a caller prefill the source text box.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCUpdateHoldingsController")]
    public class frmOCLCUpdateHoldingsController : NSWindowController
    {
        public frmMarcEditorController FrmG { get; set; }

        [Outlet]
        NSTextField txtSource { get; set; }

        /// <summary>
        /// Needs the window loaded first, because txtSource is bound from the nib and is still null
        /// before that.
        /// </summary>
        public void SetWindowOptions(string sOption)
        {
            txtSource.StringValue = sOption;
        }

        public frmOCLCUpdateHoldingsController() : base("frmOCLCUpdateHoldings")
        {
        }
    }
}
