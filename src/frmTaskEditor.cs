/*
 * Window class registered with the native runtime as frmTaskEditor; it adds nothing beyond the
 * constructors needed to create it.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmTaskEditor")]
	public class frmTaskEditor : NSWindow	{
		public frmTaskEditor (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmTaskEditor(NSCoder coder) : base (coder)
		{
		}
		public override void AwakeFromNib(){
			base.AwakeFromNib();
		}
	}
}
