/*
 * Table view delegate created from an owner controller and a table data source.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public class TableViewDelegate : NSTableViewDelegate
    {
        public TableViewDelegate(frmPreviewReportController objOwner, TableControllerDataSource objSource)
        {
        }
    }
}
