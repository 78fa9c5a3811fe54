using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmFixedElementsController")]
    public class frmFixedElementsController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }
        public enum ActionItems
        {
            Book,
            Map,
            Mixed,
            Score,
            Serial,
            Sound,
            Visual,
            ER,
            Edit
        }

        public string gfield { get; set; }

        public void LoadData(string sRecord, ActionItems lAction, string sField)
        {
            throw new NotImplementedException();
        }

        public frmFixedElementsController() : base("frmFixedElements")
        {
        }
    }
}
