/*
 * Window controller that loads the frmSQLExplorer nib and adds no behaviour beyond that.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSQLExplorerController")]
    public class frmSQLExplorerController : NSWindowController
    {

        public frmSQLExplorerController() : base("frmSQLExplorer")
        {
        }
    }
}
