/*
 * Window class registered with the native runtime as frmTaskManager; it only supplies the handle
 * and coder constructors and calls the base AwakeFromNib.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmTaskManager")]
	public class frmTaskManager : NSWindow	{
		public frmTaskManager (IntPtr handle) : base (handle)
		{
		}

        [Export("initWithCoder:")]
        public frmTaskManager(NSCoder coder) : base(coder)
		{
            
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
