using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmUpdateNotificationController")]
    public class frmUpdateNotificationController : NSWindowController
    {
        public void LoadMessage(string sMessage)
        {
            throw new NotImplementedException();
        }

        public frmUpdateNotificationController() : base("frmUpdateNotification")
        {
        }
    }
}
