using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSPARQLController")]
    partial class frmSPARQLController
    {
        [Outlet]
        AppKit.NSBox boxSamples { get; set; }

        [Outlet]
        AppKit.NSButton ckUseLocalFile { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbExamples { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbOutput { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbSparqlReferences { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpenLocalFile { get; set; }

        [Outlet]
        AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        AppKit.NSButton cmdSearch { get; set; }

        [Outlet]
        AppKit.NSTextField lbLocalStatus { get; set; }

        [Outlet]
        AppKit.NSTextField lbSummary { get; set; }

        [Outlet]
        AppKit.NSTextField txtEndpoint { get; set; }

        [Outlet]
        AppKit.NSTextView txtQuery { get; set; }

        [Outlet]
        AppKit.NSTextView txtResults { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (lbLocalStatus != null)
            {
                lbLocalStatus.Dispose();
                lbLocalStatus = null;
            }

            if (boxSamples != null)
            {
                boxSamples.Dispose();
                boxSamples = null;
            }

            if (ckUseLocalFile != null)
            {
                ckUseLocalFile.Dispose();
                ckUseLocalFile = null;
            }

            if (cmbExamples != null)
            {
                cmbExamples.Dispose();
                cmbExamples = null;
            }

            if (cmbOutput != null)
            {
                cmbOutput.Dispose();
                cmbOutput = null;
            }

            if (cmbSparqlReferences != null)
            {
                cmbSparqlReferences.Dispose();
                cmbSparqlReferences = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdOpenLocalFile != null)
            {
                cmdOpenLocalFile.Dispose();
                cmdOpenLocalFile = null;
            }

            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (cmdSearch != null)
            {
                cmdSearch.Dispose();
                cmdSearch = null;
            }

            if (lbSummary != null)
            {
                lbSummary.Dispose();
                lbSummary = null;
            }

            if (txtEndpoint != null)
            {
                txtEndpoint.Dispose();
                txtEndpoint = null;
            }

            if (txtQuery != null)
            {
                txtQuery.Dispose();
                txtQuery = null;
            }

            if (txtResults != null)
            {
                txtResults.Dispose();
                txtResults = null;
            }
        }
    }
}
