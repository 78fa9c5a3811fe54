/*
 * Window controller that loads the frmOCLCDownloader nib and adds no behaviour beyond that.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCDownloaderController")]
    public class frmOCLCDownloaderController : NSWindowController
    {

        public frmOCLCDownloaderController() : base("frmOCLCDownloader")
        {
        }
    }
}
