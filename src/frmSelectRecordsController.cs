using System.Collections;
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSelectRecordsController")]
    public class frmSelectRecordsController : NSWindowController
    {
        public bool bool_Delete { get; set; }
        public bool bool_Editor { get; set; }
        public bool IsPreviewFile { get; set; }
        public string PreviewFile { get; set; }
        public frmMarcEditorController objEditor { get; set; }
        public Hashtable record_pointers = new Hashtable();

        public void SetText(string sText)
        {
            throw new NotImplementedException();
        }

        public frmSelectRecordsController() : base("frmSelectRecords")
        {
        }
    }
}
