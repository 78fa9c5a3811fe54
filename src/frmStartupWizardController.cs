/*
 * Loads the frmStartupWizard nib; Next shows the finish window modally and closes this one once
 * the finish window's modal session ends.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmStartupWizardController")]
    public class frmStartupWizardController : NSWindowController
    {
        [Outlet]
        NSButton cmdNext { get; set; }

        public frmStartupWizardController() : base("frmStartupWizard")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdNext.Activated += CmdNext_Activated;
        }

        /// <summary>
        /// RunModalForWindow blocks until the finish window's modal session ends, so this window
        /// closes only afterwards.
        /// </summary>
        void CmdNext_Activated(object sender, EventArgs e)
        {
            frmStartupWizardFinishedController objFinished = new frmStartupWizardFinishedController();
            objFinished.Window.Center();
            NSApplication.SharedApplication.RunModalForWindow(objFinished.Window);
            NSApplication.SharedApplication.StopModal();
            Close();
        }
    }
}
