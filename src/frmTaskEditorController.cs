using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmTaskEditorController")]
    public class frmTaskEditorController : NSWindowController
    {
        public void SetTask(string sTask, int lType)
        {
            throw new NotImplementedException();
        }

        public frmTaskEditorController() : base("frmTaskEditor")
        {
        }
    }
}
