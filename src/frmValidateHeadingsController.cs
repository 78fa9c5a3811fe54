using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmValidateHeadingsController")]
    public class frmValidateHeadingsController : NSWindowController
    {
        public void LoadForm(frmMarcEditorController objEditor)
        {
            throw new NotImplementedException();
        }

        public frmValidateHeadingsController() : base("frmValidateHeadings")
        {
        }
    }
}
