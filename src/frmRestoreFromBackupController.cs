/*
 * Window controller that loads the frmRestoreFromBackup nib and adds no behaviour of its own.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmRestoreFromBackupController")]
    public class frmRestoreFromBackupController : NSWindowController
    {

        public frmRestoreFromBackupController() : base("frmRestoreFromBackup")
        {
        }
    }
}
