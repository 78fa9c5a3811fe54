/*
 * A native window class, registered with the Objective-C runtime as frmZ3950, that adds nothing
 * beyond the base window's constructors and nib loading.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace Mac_MarcEdit
{
	public partial class frmZ3950 : NSWindow
	{
	

		/// <summary>
		/// The runtime uses this constructor to wrap an already existing native window instance.
		/// </summary>
		public frmZ3950 (IntPtr handle) : base (handle) { }

		[Export("initWithCoder:")]
		public frmZ3950(NSCoder coder) : base(coder)

		{

		}


		public override void AwakeFromNib()
		{

			base.AwakeFromNib();
		}


	}
}
