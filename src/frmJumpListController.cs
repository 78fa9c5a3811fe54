/*
 * Lists the hits of a find as rows of matched line and record number. From the list, the user can
 * jump to a hit's record in the editor or write every listed record to a file. enums must hold
 * meedit60 Find_Enum items before the nib loads, or the table is never filled. Extraction saves
 * the editor content to a temp file and walks it record by record, splitting on blank lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace Mac_MarcEdit
{
	[Register ("frmJumpListController")]
	public partial class frmJumpListController : NSWindowController
	{
		private frmMarcEditorController pMarcEditor_Window;
		public frmMarcEditorController MarcEditor_Window {get {return pMarcEditor_Window;} set {pMarcEditor_Window = value;}}
		
		private ArrayList penums;
		public ArrayList enums {get {return penums;} set {penums = value;}}
			
		/// <summary>
		/// Created only in AwakeFromNib, when enums has items. Column 1 of each row holds the
		/// one-based record number.
		/// </summary>
		private TableController tableController;
		
		// Called when created from unmanaged code
		public frmJumpListController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmJumpListController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmJumpListController () : base ("frmJumpList")
		{
		}
		
		public override void AwakeFromNib ()
		{
			helpers m = new helpers();
			
			base.AwakeFromNib ();
			
			cmdClose.Activated += CmdClose_Activated;
			cmdJumpTo.Activated += CmdJumpTo_Activated;
			cmdExtract.Activated += CmdExtract_Activated;
			
			if (enums != null && enums.Count > 0) {
				tableController = new TableController (tableViewContainer);
				tableController.ClearItems();
					
				// Each hit fills the first two columns, the found line and its record number, and
				// the other columns stay empty.
				foreach(meedit60.meedit60.Find_Enum e in enums) {
					tableController.Add(new TObject(e.found_line, Convert.ToString(e.record_number), 
					"", "", "", "", "", "", "", ""));
				}
			}
			
			m.SizeLabels(this.Window, null);
		}
		
		private void CmdExtract_Activated(object sender, EventArgs e) {
			helpers m = new helpers();
			string save_file = "";
			
			save_file = m.SaveDialog(this.Window, "Save File", "", new string[2] {"mrk", "*.*"});
			if (string.IsNullOrEmpty(save_file)) {
				m.MessageBox(this, "You must specify a save file location.", "", false, false);
				return;
			}
			
			// 1) Pull the record numbers that are wanted through the index
			List<int> selected = new List<int>();
			int table_count = (int)this.tableViewContainer.RowCount;
			for (int i = 0; i < table_count; i++) {
				// Table numbers are one-based while the read loop counts from zero. For example,
				// two hits in record 3 both give index 2, which is kept once.
				int current_record = Convert.ToInt32(tableController.GetItem(i, 1)) - 1;
				if (!selected.Contains(current_record)) {
					selected.Add(current_record);
				}
			}
			
			// 2) Generate a temporary file to read through
			string temp_file = m.GenerateTempFile();
			// The temp file is read back with the editor's pEncoding, while the output is written
			// as UTF-8 without a byte order mark.
			MarcEditor_Window.SaveFile(temp_file, false, false);
			
			StreamWriter sw = new StreamWriter(save_file, false, new UTF8Encoding(false));
			
			int record_count = 0;
			using (StreamReader sr = new StreamReader(temp_file, MarcEditor_Window.pEncoding)) {
				string record = "";
				while (sr.Peek() > -1) {
					string line = sr.ReadLine();
					
					// A blank line ends a record; further blank lines end none. The last line of
					// the file also closes the record, after it is added to it.
					if (line.Trim().Length == 0 || sr.Peek() == -1) {
						if (line.Trim().Length > 0) {
							record = record + line + Environment.NewLine;
						}
						// Skipping empty records keeps record_count in step when blank lines
						// repeat. For example, with two blank lines after record 1, the next
						// record is still index 1.
						if (record.Length == 0)
							continue;
						if (selected.Contains(record_count)) {
							// WriteLine adds a newline after the record's own final one, so output
							// records are separated by a blank line.
							sw.WriteLine(record);
						}
						record_count++;
						record = "";
					} else {
						record = record + line + Environment.NewLine;
					}
				}
			}
			sw.Close();
			
			m.MessageBox(this, "Records have been extracted and saved into: \n" + save_file, "", false, false);
		}
		
		private void CmdJumpTo_Activated(object sender, EventArgs e) {
			helpers m = new helpers();
			
			// With no row selected nothing happens. Otherwise the one-based number from column 1
			// goes to JumpToRecord unchanged.
			if (this.tableViewContainer.SelectedRow > -1) {
				MarcEditor_Window.JumpToRecord(Convert.ToInt32(this.tableController.GetItem(
				(int)this.tableViewContainer.SelectedRow, 1)));
			}
		}
		
		private void CmdClose_Activated(object sender, EventArgs e) {
			Close();
		}
		
		//strongly typed window accessor
		public new frmJumpList Window {
			get { return (frmJumpList)base.Window; }
		}
	}
}
