/*
 * Window controller for the frmZ3950 nib that carries an editor window reference and ILS settings
 * for its caller; LoadDefault shows the given number, as decimal text, in the default server
 * field.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmZ3950Controller")]
    public class frmZ3950Controller : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }
        public string ils_profile { get; set; }
        public bool isILS { get; set; }
        public bool IsAlma { get; set; }

        [Outlet]
        NSTextField txtDefaultServer { get; set; }

        public void LoadDefault(int lDefault)
        {
            txtDefaultServer.StringValue = lDefault.ToString();
        }

        public frmZ3950Controller() : base("frmZ3950")
        {
        }
    }
}
