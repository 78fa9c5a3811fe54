/*
 * Wires two buttons when the nib loads: SPARQL opens a SPARQL window and Close closes this one.
 * The outlets are declared after the handlers but are connected by the nib load before
 * AwakeFromNib runs.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The linked-data tools; the SPARQL browser starts from here.
    /// </summary>
    [Register("frmMARCNextController")]
    public class frmMARCNextController : NSWindowController
    {

        public frmMARCNextController() : base("frmMARCNext")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdSPARQL.Activated += CmdSPARQL_Activated;
            cmdClose.Activated += CmdClose_Activated;
        }

        private void CmdSPARQL_Activated(object sender, EventArgs e)
        {
            // Creates a new controller on each click and keeps no reference to it, so repeated
            // clicks open more windows.
            frmSPARQLController objForm = new frmSPARQLController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        [Outlet]
        NSButton cmdSPARQL { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }
    }
}
