using Foundation;

namespace Mac_MarcEdit
{
partial class frmJumpListController
{
    [Outlet]
    AppKit.NSButton cmdClose { get; set; }

    [Outlet]
    AppKit.NSButton cmdExtract { get; set; }

    [Outlet]
    AppKit.NSButton cmdJumpTo { get; set; }

    [Outlet]
    AppKit.NSTableView tableViewContainer { get; set; }

    [Outlet]
    AppKit.NSTableCellView tblCell1 { get; set; }

    [Outlet]
    AppKit.NSTableCellView tblCell2 { get; set; }
    
    void ReleaseDesignerOutlets ()
    {
        if (cmdClose != null) {
            cmdClose.Dispose ();
            cmdClose = null;
        }

        if (cmdJumpTo != null) {
            cmdJumpTo.Dispose ();
            cmdJumpTo = null;
        }

        if (tableViewContainer != null) {
            tableViewContainer.Dispose ();
            tableViewContainer = null;
        }

        if (tblCell1 != null) {
            tblCell1.Dispose ();
            tblCell1 = null;
        }

        if (tblCell2 != null) {
            tblCell2.Dispose ();
            tblCell2 = null;
        }

        if (cmdExtract != null) {
            cmdExtract.Dispose ();
            cmdExtract = null;
        }
    }
}
}
