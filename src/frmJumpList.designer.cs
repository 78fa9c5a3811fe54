using System;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;


namespace Mac_MarcEdit
{
	[Register ("frmJumpList")]
	public class frmJumpList : NSWindow
	{	    
		public frmJumpList (IntPtr handle) : base (handle)
        {
        }
        
        [Export ("initWithCoder:")]
        public frmJumpList (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

        }
	}
}
