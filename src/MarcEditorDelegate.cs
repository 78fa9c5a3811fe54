using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The editor window's delegate: asks before a window with unsaved text closes, and on closing
    /// removes the window's autosave file and its empty session log.
    /// </summary>
    public class MarcEditorDelegate : NSWindowDelegate
    {
        private frmMarcEditorController pEditor;

        public MarcEditorDelegate(frmMarcEditorController objEditor)
        {
            pEditor = objEditor;
        }

        public override bool WindowShouldClose(NSObject sender)
        {
            if (!pEditor.txt_change)
            {
                return true;
            }
            NSAlert alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.MessageText = "There is unsaved content in the MarcEditor.";
            alert.AddButton("Save");
            alert.AddButton("Cancel");
            alert.AddButton("Close");
            long lResult = (long)alert.RunSheetModal(pEditor.Window);
            if (lResult == 1001)
            {
                return false;
            }
            if (lResult == 1000)
            {
                pEditor.MnuFileSave_Activated(pEditor, new EventArgs());
            }
            return true;
        }

        public override void WillClose(NSNotification notification)
        {
            pEditor.DeleteAutoBackup();
            pEditor.CleanupSessionLog();
        }
    }
}
