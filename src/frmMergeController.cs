/*
 * Window controller that loads its window from the frmMerge nib and adds no behaviour of its own.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMergeController")]
    public class frmMergeController : NSWindowController
    {

        public frmMergeController() : base("frmMerge")
        {
        }
    }
}
