/*
 * Records are split on blank lines, and each one is listed by its number and the first 245 line it
 * holds. SetText fills record_pointers and the table, and row activation keeps lMarked in step.
 * Process reads both to write the records it keeps. Binary input is first turned into mnemonic
 * text in a temp file, which is deleted once read. SetText uses tableController, so it must run
 * after AwakeFromNib.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Lists the records of a file (or of the editor's text); a picked row is marked or unmarked.
    /// Process writes the marked records to a new file (from the editor, loads them there to be
    /// saved back in place) or, with delete on, drops them (from the editor, else into a new file
    /// without them).
    /// </summary>
    [Register("frmSelectRecordsController")]
    public class frmSelectRecordsController : NSWindowController
    {
        [Outlet]
        NSTextField txtSource { get; set; }

        [Outlet]
        NSButton cmdOpen { get; set; }

        [Outlet]
        NSTableView tableRecords { get; set; }

        [Outlet]
        NSButton ckDelete { get; set; }

        [Outlet]
        NSTextField lbStatus { get; set; }

        [Outlet]
        NSButton cmdProcess { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        /// <summary>
        /// Seeds the delete checkbox when the window loads and follows the checkbox afterwards;
        /// when true, Process keeps the unmarked records instead of the marked ones.
        /// </summary>
        public bool bool_Delete { get; set; }
        /// <summary>
        /// When true and objEditor is set, records come from the editor and the result goes back to
        /// it instead of to a file; the Open button is hidden.
        /// </summary>
        public bool bool_Editor { get; set; }
        /// <summary>
        /// When true, PreviewFile sets the folder the save dialog starts in and is passed to the
        /// editor as previewed_mrc_file_name.
        /// </summary>
        public bool IsPreviewFile { get; set; }
        public string PreviewFile { get; set; }
        public frmMarcEditorController objEditor { get; set; }
        // Record number (1-based) to the record's mnemonic text.
        public Hashtable record_pointers = new Hashtable();

        /// <summary>
        /// Rows hold the mark ("X" or empty) in column 0, the record number in column 1 and the
        /// title in column 2.
        /// </summary>
        private TableController tableController;
        /// <summary>
        /// Record numbers that are currently marked, each held at most once, kept in the order they
        /// were marked.
        /// </summary>
        private List<int> lMarked = new List<int>();
        /// <summary>
        /// Used both to read the temp text and to write results; UTF-8 without a byte-order mark
        /// unless the editor supplies its own encoding.
        /// </summary>
        private Encoding pEncoding = new UTF8Encoding(false);

        public frmSelectRecordsController() : base("frmSelectRecords")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            tableController = new TableController(tableRecords);
            // bool_Delete is read here only once, so it must be set before the window loads to
            // show in the checkbox.
            ckDelete.State = bool_Delete ? NSCellStateValue.On : NSCellStateValue.Off;
            cmdOpen.Hidden = bool_Editor;
            cmdOpen.Activated += CmdOpen_Activated;
            tableRecords.Activated += TableRecords_Activated;
            // Keeps bool_Delete in step with the checkbox, which Process reads.
            ckDelete.Activated += (sender, e) => bool_Delete = ckDelete.State == NSCellStateValue.On;
            cmdProcess.Activated += CmdProcess_Activated;
            cmdClose.Activated += (sender, e) => Close();
        }

        /// <summary>
        /// Lists the records of sText; from the editor, its current text (unsaved edits included).
        /// A binary file is read through the MARC engine.
        /// </summary>
        public void SetText(string sText)
        {
            helpers h = new helpers();
            txtSource.StringValue = sText ?? "";
            // Clears the previous listing; numbering is derived from record_pointers.Count, so it
            // would otherwise carry on from the last file.
            record_pointers.Clear();
            lMarked.Clear();
            tableController.ClearItems();
            string sFile = sText;
            // The editor's text is saved to a temp file and read in the editor's encoding.
            if (bool_Editor && objEditor != null)
            {
                pEncoding = objEditor.pEncoding ?? pEncoding;
                sFile = h.GenerateTempFile();
                objEditor.SaveFile(sFile, false, false);
            }
            else if (File.Exists(sText) && !IsMnemonic(sText))
            {
                sFile = h.GenerateTempFile();
                int lError;
                string sSource = sText;
                h.CreateMARCEngine().ReadMarc(ref sSource, ref sFile, out lError);
            }
            // A missing source file, or a conversion that produced no file, leaves the list empty.
            if (!File.Exists(sFile))
                return;
            StringBuilder sb = new StringBuilder();
            string sTitle = "";
            using (StreamReader sr = new StreamReader(sFile, pEncoding))
            {
                string sLine;
                // A do-while, so the final null from ReadLine still runs the body once more and
                // stores the last record when the file doesn't end with a blank line.
                do
                {
                    sLine = sr.ReadLine();
                    // Blank or whitespace-only lines end a record; a run of blank lines adds
                    // nothing, because sb is already empty.
                    if (sLine == null || sLine.Trim().Length == 0)
                    {
                        if (sb.Length > 0)
                        {
                            // Numbers are 1-based and consecutive: the third record stored gets 3,
                            // the key that both row toggling and Process use.
                            int iRec = record_pointers.Count + 1;
                            record_pointers[iRec] = sb.ToString();
                            tableController.Add(new TObject("", iRec.ToString(), sTitle, "", "", "", "", "", "", ""));
                        }
                        sb.Clear();
                        sTitle = "";
                        continue;
                    }
                    // Only the first 245 line of a record gives the title, taken from index 6 on;
                    // for example "=245  10$aTitle" gives "10$aTitle".
                    if (sLine.StartsWith("=245") && sLine.Length > 6 && sTitle.Length == 0)
                        sTitle = sLine.Substring(6);
                    // Lines are rejoined with the platform newline, so each stored record ends
                    // with one.
                    sb.Append(sLine).Append(Environment.NewLine);
                }
                while (sLine != null);
            }
            // Deletes only temp files; sFile equals sText when a mnemonic file was read in place.
            if (sFile != sText)
                File.Delete(sFile);
            ShowStatus();
        }

        private static bool IsMnemonic(string sFile)
        {
            // Goes by extension alone and ignores case, so "Records.MRK" counts as text while
            // "records.mrc" does not.
            string sExt = Path.GetExtension(sFile).ToLower();
            return sExt == ".mrk" || sExt == ".mrk8" || sExt == ".txt" || sExt == ".tmp";
        }

        private void ShowStatus()
        {
            // For example, "2 of 10 records selected".
            lbStatus.StringValue = lMarked.Count.ToString() + " of " + record_pointers.Count.ToString() + " records selected";
        }

        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sFile = h.OpenDialog(this, "Open File", "", new string[] { "MARC File", "mrc", "mrk", "*.*" }, true);
            if (!string.IsNullOrEmpty(sFile))
                SetText(sFile);
        }

        /// <summary>
        /// Toggles the mark on the activated row, taking the record number from column 1 rather
        /// than from the row index.
        /// </summary>
        private void TableRecords_Activated(object sender, EventArgs e)
        {
            int lRow = (int)tableRecords.SelectedRow;
            // SelectedRow is -1 when no row is selected.
            if (lRow < 0)
                return;
            int iRec = Convert.ToInt32(tableController.GetItem(lRow, 1));
            bool bMark = !lMarked.Contains(iRec);
            if (bMark)
                lMarked.Add(iRec);
            else
                lMarked.Remove(iRec);
            // SetItem replaces the whole row, so the number and the title from column 2 are
            // written back along with the new mark.
            tableController.SetItem(new TObject(bMark ? "X" : "", iRec.ToString(), tableController.GetItem(lRow, 2), "", "", "", "", "", "", ""), lRow);
            ShowStatus();
        }

        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Nothing is written when no record is marked, even with delete on.
            if (lMarked.Count == 0)
            {
                h.MessageBox(this, "No records have been selected.", "Select Records");
                return;
            }
            string sResult = h.GenerateTempFile();
            int lCount = 0;
            using (StreamWriter sw = new StreamWriter(sResult, false, pEncoding))
            {
                // Records are written in file order, not in the order they were marked.
                for (int iRec = 1; iRec <= record_pointers.Count; iRec++)
                {
                    // A record is kept when its mark differs from bool_Delete. For 5 records with
                    // 2 and 4 marked, extracting writes 2 and 4, and deleting writes 1, 3 and 5.
                    if (lMarked.Contains(iRec) != bool_Delete)
                    {
                        // The stored text already ends in a newline, so WriteLine leaves a blank
                        // line after each record, which is the separator SetText splits on.
                        sw.WriteLine(record_pointers[iRec]);
                        lCount++;
                    }
                }
            }
            // Deleting inside the editor: the current text is saved first, then passed to
            // SetSpecialUndo with the result file and the number of records removed.
            if (bool_Delete && bool_Editor && objEditor != null)
            {
                string sOriginal = h.GenerateTempFile();
                objEditor.SaveFile(sOriginal, false, false);
                h.SetSpecialUndo(objEditor, lMarked.Count, sOriginal, sResult);
                h.MessageBox(this, lMarked.Count.ToString() + " records have been removed.", "Select Records");
                Close();
                return;
            }
            // Extracting inside the editor: the editor loads only the kept records. array_Extract
            // gets their 0-based positions in marking order (record 3 becomes "2"), and
            // array_DestFile gets the source path.
            if (bool_Editor && objEditor != null)
            {
                objEditor.LoadFile(sResult);
                objEditor.array_Extract = new ArrayList();
                foreach (int iRec in lMarked)
                    objEditor.array_Extract.Add((iRec - 1).ToString());
                objEditor.array_DestFile = txtSource.StringValue;
                if (IsPreviewFile)
                    objEditor.previewed_mrc_file_name = PreviewFile;
                Close();
                return;
            }
            // The save dialog starts in the preview file's folder when one is set, otherwise in
            // the source file's folder.
            string sDir = Path.GetDirectoryName(IsPreviewFile && !string.IsNullOrEmpty(PreviewFile) ? PreviewFile : txtSource.StringValue);
            string sSave = h.SaveDialog(this.Window, "Save File", sDir, new string[] { "mrk", "mrc" });
            if (string.IsNullOrEmpty(sSave))
            {
                // A cancelled save discards the temp result.
                File.Delete(sResult);
                return;
            }
            // A name ending in .mrc, in any case, is converted from the mnemonic temp file by the
            // engine's ReadMnemonic; any other name gets a plain copy of the text.
            if (sSave.ToLower().EndsWith(".mrc"))
            {
                int lError;
                h.CreateMARCEngine().ReadMnemonic(ref sResult, ref sSave, out lError);
                File.Delete(sResult);
            }
            else
            {
                File.Copy(sResult, sSave, true);
                File.Delete(sResult);
            }
            h.MessageBox(this, lCount.ToString() + " records have been saved to: " + sSave, "Select Records");
        }
    }
}
