using System;
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using ObjCRuntime;


namespace Mac_MarcEdit
{
	[Foundation.Register("frmMarcEditorBatchEdits")]
	public class frmMarcEditorBatchEdits : AppKit.NSWindow
	{	    
	    
		public frmMarcEditorBatchEdits (IntPtr handle) : base (handle)
        {
        }
        
        [Foundation.Export ("initWithCoder:")]
        public frmMarcEditorBatchEdits (Foundation.NSCoder coder) : base (coder)
        {
        }
        
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
	}
}
