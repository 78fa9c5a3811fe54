/*
 * Loads its window from the frmOpenRefine nib and exposes one call that sets the import and export
 * radio buttons.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOpenRefineController")]
    public class frmOpenRefineController : NSWindowController
    {
        [Outlet]
        NSButton rdImport { get; set; }

        [Outlet]
        NSButton rdExport { get; set; }

        /// <summary>
        /// Applies both states exactly as given; nothing here makes them differ, so the caller
        /// decides which button ends up on.
        /// </summary>
        public void SetRadioValue(NSCellStateValue lImport, NSCellStateValue lExport)
        {
            rdImport.State = lImport;
            rdExport.State = lExport;
        }

        public frmOpenRefineController() : base("frmOpenRefine")
        {
        }
    }
}
