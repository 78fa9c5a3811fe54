/*
 * Window class registered with Objective-C as "MarcTools" so interface files can create it; it
 * adds nothing to NSWindow.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register("MarcTools")]
    public class MarcTools : NSWindow
    {
        #region Constructors
        /// <summary>
        /// Lets the runtime wrap an existing native window through its handle.
        /// </summary>
        public MarcTools (IntPtr handle) : base (handle)
        {
        }
        /// <summary>
        /// Called when the window is loaded from an archived nib.
        /// </summary>
        [Export ("initWithCoder:")]
        public MarcTools (NSCoder coder) : base (coder)
        {
        }
        public override void AwakeFromNib(){
            base.AwakeFromNib();

        }

		#endregion

	}
}
