/*
 * Window controller for the frmUpdateNotification nib; LoadMessage puts the given text into the
 * message view, so the window must be loaded before it is called.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmUpdateNotificationController")]
    public class frmUpdateNotificationController : NSWindowController
    {
        [Outlet]
        NSTextView txtMessage { get; set; }

        public void LoadMessage(string sMessage)
        {
            txtMessage.Value = sMessage;
        }

        public frmUpdateNotificationController() : base("frmUpdateNotification")
        {
        }
    }
}
