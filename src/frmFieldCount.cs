/*
 * Cocoa window exposed to the Objective-C runtime so interface files can instantiate it; it adds
 * no behavior to NSWindow.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmFieldCount")]
	public class frmFieldCount : NSWindow
	{
		public frmFieldCount (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Runs when the window is unarchived from an interface file.
		/// </summary>
		[Export ("initWithCoder:")]
		public frmFieldCount (NSCoder coder) : base (coder) { }
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();	
		}
	}
}
