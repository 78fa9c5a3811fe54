using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Edits the XML function list: new profile-based functions are made with the XML/JSON profile
    /// wizard, which registers them in the list.
    /// </summary>
    [Register("frmEditXMLFunctionsController")]
    public class frmEditXMLFunctionsController : NSWindowController
    {
        public MarcToolsController objParent { get; set; }

        public frmEditXMLFunctionsController() : base("frmEditXMLFunctions")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdProfileWizard.Activated += CmdProfileWizard_Activated;
            cmdClose.Activated += CmdClose_Activated;
        }

        private void CmdProfileWizard_Activated(object sender, EventArgs e)
        {
            frmXMLProfilerWizardController c = new frmXMLProfilerWizardController();
            c.Window.Center();
            c.ShowWindow(this);
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            // MARC Tools reads the list again, so a function the wizard added can be chosen.
            if (objParent != null)
            {
                objParent.BuildList();
            }
            Close();
        }

        [Outlet]
        NSButton cmdProfileWizard { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }
    }
}
