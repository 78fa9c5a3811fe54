/*
 * Loads its window from the frmSearchILSGeneric nib and carries four settable values: an editor
 * reference (pCaller), a host name, an object type string and an untyped search object.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSearchILSGenericController")]
    public class frmSearchILSGenericController : NSWindowController
    {
        public frmMarcEditorController pCaller { get; set; }
        public string HostName { get; set; }
        public string TypeOfObject { get; set; }
        public object SearchObject { get; set; }

        public frmSearchILSGenericController() : base("frmSearchILSGeneric")
        {
        }
    }
}
