/*
 * Window controller loaded from the frmBuildLinks nib, holding an editor controller in
 * MarcEditor_Window.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmBuildLinksController")]
    public class frmBuildLinksController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmBuildLinksController() : base("frmBuildLinks")
        {
        }
    }
}
