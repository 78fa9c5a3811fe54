/*
 * Window controller for the frmValidateHeadings nib; LoadForm keeps a reference to the given
 * editor window and shows that editor's Loaded_File in the source field, or an empty field when it
 * is null.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmValidateHeadingsController")]
    public class frmValidateHeadingsController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        [Outlet]
        NSTextField txtSource { get; set; }

        public void LoadForm(frmMarcEditorController objEditor)
        {
            MarcEditor_Window = objEditor;
            txtSource.StringValue = objEditor.Loaded_File ?? "";
        }

        public frmValidateHeadingsController() : base("frmValidateHeadings")
        {
        }
    }
}
