using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmUnimarcController")]
    partial class frmUnimarcController
    {
        [Outlet]
        AppKit.NSBox boxOptions { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbSelectFormat { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        AppKit.NSTextField txtDest { get; set; }

        [Outlet]
        AppKit.NSTextField txtSource { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (cmbSelectFormat != null)
            {
                cmbSelectFormat.Dispose();
                cmbSelectFormat = null;
            }

            if (boxOptions != null)
            {
                boxOptions.Dispose();
                boxOptions = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdOpen != null)
            {
                cmdOpen.Dispose();
                cmdOpen = null;
            }

            if (cmdProcess != null)
            {
                cmdProcess.Dispose();
                cmdProcess = null;
            }

            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }

            if (txtDest != null)
            {
                txtDest.Dispose();
                txtDest = null;
            }

            if (txtSource != null)
            {
                txtSource.Dispose();
                txtSource = null;
            }
        }
    }
}
