/*
 * Window controller loaded from the frmBuildNewField nib, holding an editor controller in
 * MarcEditor_Window.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmBuildNewFieldController")]
    public class frmBuildNewFieldController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmBuildNewFieldController() : base("frmBuildNewField")
        {
        }
    }
}
