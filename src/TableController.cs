/*
 * Wraps a table view and its data source so that callers can change rows and the view is redrawn.
 * TableControllerDataSource owns the row list and receives every change. The constructor attaches
 * it, so the table reads its rows from there from the start.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Holds the rows of an NSTableView and keeps the view in step with them.
    /// </summary>
    public class TableController
    {
        private NSTableView pTable;
        private TableControllerDataSource pSource;

        public TableController(NSTableView objTable)
        {
            pTable = objTable;
            pSource = new TableControllerDataSource(objTable);
            pTable.DataSource = pSource;
        }

        public void Add(TObject objRow)
        {
            // Add needs no reload of its own because AddRow is asked to reload. The other changes
            // reload here because the data source methods do not.
            pSource.AddRow(objRow, true);
        }

        public void SetItem(TObject objRow, int lRow)
        {
            pSource.SetRow(objRow, lRow);
            pTable.ReloadData();
        }

        public void DeleteItem(int lRow)
        {
            pSource.DeleteRow(lRow);
            pTable.ReloadData();
        }

        public void ClearItems()
        {
            pSource.ClearAllItems();
            pTable.ReloadData();
        }

        public string GetItem(int lRow, int lColumn)
        {
            return pSource.GetItem(lRow, lColumn);
        }

        public nint GetRowCount()
        {
            return pSource.GetRowCount(pTable);
        }
    }
}
