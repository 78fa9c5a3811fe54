using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The editor's text view delegate: a change to the text marks the document changed.
    /// </summary>
    public class TextViewDelegate : NSTextViewDelegate
    {
        private frmMarcEditorController pEditor;

        public TextViewDelegate(frmMarcEditorController objEditor)
        {
            pEditor = objEditor;
        }

        public override void TextDidChange(NSNotification notification)
        {
            pEditor.txt_change = true;
        }
    }
}
