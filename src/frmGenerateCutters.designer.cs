using System;
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using ObjCRuntime;


namespace Mac_MarcEdit
{
	[Register ("frmGenerateCutters")]
	public class frmGenerateCutters : NSWindow
	{
	    public frmGenerateCutters (IntPtr handle) : base (handle)
        {
        }
        
        [Export ("initWithCoder:")]
        public frmGenerateCutters (NSCoder coder) : base (coder)
        {
        }
        
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
	}
}
