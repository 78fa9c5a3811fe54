/*
 * Loads its window from the frmOAIHarvester nib and carries pCaller, a settable reference to an
 * editor controller.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOAIHarvesterController")]
    public class frmOAIHarvesterController : NSWindowController
    {
        public frmMarcEditorController pCaller { get; set; }

        public frmOAIHarvesterController() : base("frmOAIHarvester")
        {
        }
    }
}
