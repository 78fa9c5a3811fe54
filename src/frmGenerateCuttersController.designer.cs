using Foundation;

namespace Mac_MarcEdit
{
partial class frmGenerateCuttersController
{
    [Outlet]
    AppKit.NSBox boxLcCutter { get; set; }

    [Outlet]
    AppKit.NSBox boxsanborn { get; set; }

    [Outlet]
    AppKit.NSButton cmdClose { get; set; }

    [Outlet]
    AppKit.NSButton cmdProcess { get; set; }

    [Outlet]
    AppKit.NSMatrix matrixOptions { get; set; }

    [Outlet]
    AppKit.NSButton rdCustomField { get; set; }

    [Outlet]
    AppKit.NSButton rdMainEntry { get; set; }

    [Outlet]
    AppKit.NSButtonCell rdOrder1xx2xx { get; set; }

    [Outlet]
    AppKit.NSButtonCell rdOrder2xx1xx { get; set; }

    [Outlet]
    AppKit.NSTextField txtCustomField { get; set; }

    [Outlet]
    AppKit.NSTextField txtCustomQualifier { get; set; }

    [Outlet]
    AppKit.NSTextField txtCutterField { get; set; }

    void ReleaseDesignerOutlets ()
    {
        if (cmdClose != null) {
            cmdClose.Dispose ();
            cmdClose = null;
        }

        if (cmdProcess != null) {
            cmdProcess.Dispose ();
            cmdProcess = null;
        }

        if (matrixOptions != null) {
            matrixOptions.Dispose ();
            matrixOptions = null;
        }

        if (rdOrder1xx2xx != null) {
            rdOrder1xx2xx.Dispose ();
            rdOrder1xx2xx = null;
        }

        if (rdOrder2xx1xx != null) {
            rdOrder2xx1xx.Dispose ();
            rdOrder2xx1xx = null;
        }

        if (txtCutterField != null) {
            txtCutterField.Dispose ();
            txtCutterField = null;
        }

        if (rdMainEntry != null) {
            rdMainEntry.Dispose ();
            rdMainEntry = null;
        }

        if (rdCustomField != null) {
            rdCustomField.Dispose ();
            rdCustomField = null;
        }

        if (txtCustomField != null) {
            txtCustomField.Dispose ();
            txtCustomField = null;
        }

        if (txtCustomQualifier != null) {
            txtCustomQualifier.Dispose ();
            txtCustomQualifier = null;
        }

        if (boxsanborn != null) {
            boxsanborn.Dispose ();
            boxsanborn = null;
        }

        if (boxLcCutter != null) {
            boxLcCutter.Dispose ();
            boxLcCutter = null;
        }
    }
}
}
