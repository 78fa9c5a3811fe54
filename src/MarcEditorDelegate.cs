using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public class MarcEditorDelegate : NSWindowDelegate
    {
        private frmMarcEditorController pEditor;

        public MarcEditorDelegate(frmMarcEditorController objEditor)
        {
            pEditor = objEditor;
        }
    }
}
