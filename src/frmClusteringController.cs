/*
 * Window controller for the clustering window, loaded from the frmClustering nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmClusteringController")]
    public class frmClusteringController : NSWindowController
    {

        public frmClusteringController() : base("frmClustering")
        {
        }
    }
}
