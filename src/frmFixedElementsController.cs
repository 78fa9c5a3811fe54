/*
 * Edits one 006 or 008 field as a fixed-width character array divided into named positions.
 * LoadData picks the layout from the tag and form of material, fills aData, and builds lPositions
 * and lNames as parallel lists whose index is also the table row. ShowData redraws the table and
 * the whole-field text from aData. Choosing a row copies that element into txtValue, typing there
 * rewrites only its positions, and typing in txtData replaces the whole array. Save writes aData
 * into MarcEditor_Window's text, so gfield and MarcEditor_Window must be set, and LoadData must
 * run after the window loads.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Shows an 006 or 008 element by element for one form of material; Save writes the field
    /// into the record at the editor's caret (an edit replaces the caret line).
    /// </summary>
    [Register("frmFixedElementsController")]
    public class frmFixedElementsController : NSWindowController
    {
        [Outlet]
        NSTextField lblField { get; set; }

        [Outlet]
        NSTableView tblElements { get; set; }

        [Outlet]
        NSTextField txtValue { get; set; }

        [Outlet]
        NSTextField txtData { get; set; }

        [Outlet]
        NSButton cmdSave { get; set; }

        [Outlet]
        NSButton cmdCancel { get; set; }

        /// <summary>
        /// Read only by Save, which takes its text view and sets its changed flag, so it must be
        /// set before Save is pressed.
        /// </summary>
        public frmMarcEditorController MarcEditor_Window { get; set; }
        /// <summary>
        /// Edit is not a key of dictElements. LoadData replaces it with the form read from the data
        /// or the leader before the lookup.
        /// </summary>
        public enum ActionItems
        {
            Book,
            Map,
            Mixed,
            Score,
            Serial,
            Sound,
            Visual,
            ER,
            Edit
        }

        /// <summary>
        /// Exactly "006" selects the 18-position 006 layout, and every other value gets the
        /// 40-position 008 layout. Save writes this tag and compares it against record tags when
        /// inserting.
        /// </summary>
        public string gfield { get; set; }

        // 008/18-34 (006/01-17) by form of material, with its 006/00 code first.
        private static readonly Dictionary<ActionItems, string> dictElements = new Dictionary<ActionItems, string>()
        {
            { ActionItems.Book, "a|18-21 Illustrations;22 Target audience;23 Form of item;24-27 Nature of contents;28 Government publication;29 Conference publication;30 Festschrift;31 Index;33 Literary form;34 Biography" },
            { ActionItems.Map, "e|18-21 Relief;22-23 Projection;25 Type of cartographic material;28 Government publication;29 Form of item;31 Index;33-34 Special format characteristics" },
            { ActionItems.Mixed, "p|23 Form of item" },
            { ActionItems.Score, "c|18-19 Form of composition;20 Format of music;21 Music parts;22 Target audience;23 Form of item;24-29 Accompanying matter;30-31 Literary text for sound recordings;33 Transposition and arrangement" },
            { ActionItems.Sound, "j|18-19 Form of composition;20 Format of music;21 Music parts;22 Target audience;23 Form of item;24-29 Accompanying matter;30-31 Literary text for sound recordings;33 Transposition and arrangement" },
            { ActionItems.Serial, "s|18 Frequency;19 Regularity;21 Type of continuing resource;22 Form of original item;23 Form of item;24 Nature of entire work;25-27 Nature of contents;28 Government publication;29 Conference publication;33 Original alphabet or script of title;34 Entry convention" },
            { ActionItems.Visual, "g|18-20 Running time;22 Target audience;28 Government publication;29 Form of item;33 Type of visual material;34 Technique" },
            { ActionItems.ER, "m|22 Target audience;23 Form of item;26 Type of computer file;28 Government publication" }
        };
        /// <summary>
        /// Positions 00-17 and 35-39 are the same for every form, so only 18-34 come from
        /// dictElements. The head ends with ';' and the tail starts with one, so joining head, form
        /// list and tail gives one list covering 00-39.
        /// </summary>
        private const string s008Head = "00-05 Date entered on file;06 Type of date/Publication status;07-10 Date 1;11-14 Date 2;15-17 Place of publication;";
        private const string s008Tail = ";35-37 Language;38 Modified record;39 Cataloging source";

        /// <summary>
        /// Holds one character per position. LoadData pads it to at least 18 or 40, and later edits
        /// never shorten it.
        /// </summary>
        private char[] aData = new char[0];
        /// <summary>
        /// Each entry is {start, length} and matches lNames and the table rows by index.
        /// </summary>
        private List<int[]> lPositions = new List<int[]>();
        private List<string> lNames = new List<string>();
        private TableController objTable;
        /// <summary>
        /// True when LoadData was given Edit. Save then overwrites the caret line instead of
        /// inserting a new one.
        /// </summary>
        private bool bEdit = false;

        public frmFixedElementsController() : base("frmFixedElements")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.Title = "Fixed Field Editor";
            objTable = new TableController(tblElements);
            tblElements.Activated += TblElements_Activated;
            txtValue.Changed += TxtValue_Changed;
            txtData.Changed += TxtData_Changed;
            cmdSave.Activated += CmdSave_Activated;
            // Cancel closes without touching the editor, because every change so far exists only
            // in aData.
            cmdCancel.Activated += (sender, e) => Close();
        }

        /// <summary>
        /// sRecord: the field line being edited ("=008  ..."), or "" for a new field of gfield;
        /// sLDR: the record's leader data, which gives an 008's form of material.
        /// </summary>
        public void LoadData(string sRecord, ActionItems lAction, string sLDR)
        {
            string sTag = gfield;
            string sData = "";
            bEdit = lAction == ActionItems.Edit;
            if (bEdit)
            {
                // Skips the six characters of "=008  " (the sign, the tag and two spaces), which
                // matches the line Save builds. A line of six or fewer characters gives empty
                // data, which the defaults below then fill.
                sData = sRecord.Length > 6 ? sRecord.Substring(6).TrimEnd('\r', '\n') : "";
                // A 006 takes its form from its own first character, and empty data counts as 'a'.
                // The blank level passed along never makes it Serial. An 008 uses leader positions
                // 06 and 07: 'a' and 's' give Serial, and a leader shorter than 8 gives Book.
                if (sTag == "006")
                    lAction = FormOf(sData.Length > 0 ? sData[0] : 'a', ' ');
                else
                    lAction = sLDR.Length > 7 ? FormOf(sLDR[6], sLDR[7]) : ActionItems.Book;
            }
            // aSpec[0] is the 006/00 code and aSpec[1] is the element list.
            string[] aSpec = dictElements[lAction].Split('|');
            string sSpec = sTag == "006" ? "00 Form of material;" + aSpec[1] : s008Head + aSpec[1] + s008Tail;
            // A new 006 starts with its form code, and a new 008 starts with today's date as six
            // yyMMdd digits in 00-05.
            if (sData.Length == 0)
                sData = sTag == "006" ? aSpec[0] : DateTime.Now.ToString("yyMMdd");
            // Backslash fills every unset position. PadRight never truncates, so data longer than
            // 18 or 40 keeps its full length.
            aData = sData.PadRight(sTag == "006" ? 18 : 40, '\\').ToCharArray();

            lPositions.Clear();
            lNames.Clear();
            foreach (string sElement in sSpec.Split(';'))
            {
                // The text before the first space is the range. "18-21" splits to ["18","21"], and
                // a lone "22" gives ["22"], so its start and end are equal.
                string[] aRange = sElement.Substring(0, sElement.IndexOf(' ')).Split('-');
                int iStart = Convert.ToInt32(aRange[0]);
                int iEnd = Convert.ToInt32(aRange[aRange.Length - 1]);
                // 006/01-17 hold what 008/18-34 hold.
                if (sTag == "006" && iStart >= 18)
                {
                    iStart -= 17;
                    iEnd -= 17;
                }
                // Stored as start and length. 18-21 becomes {18, 4}, or {1, 4} in a 006 after the
                // shift.
                lPositions.Add(new int[] { iStart, iEnd - iStart + 1 });
                lNames.Add(sElement.Substring(sElement.IndexOf(' ') + 1));
            }
            // Shows text such as "008 Serial". For an edit it shows the form worked out from the
            // data, not Edit.
            lblField.StringValue = sTag + " " + lAction.ToString();
            ShowData();
        }

        /// <summary>
        /// A type with no case falls back to Book. 'a' or 't' becomes Serial only when the level is
        /// 'b', 'i' or 's', and any other level gives Book.
        /// </summary>
        private static ActionItems FormOf(char cType, char cLevel)
        {
            switch (cType)
            {
                case 'a':
                case 't':
                    return "bis".IndexOf(cLevel) > -1 ? ActionItems.Serial : ActionItems.Book;
                case 'c':
                case 'd':
                    return ActionItems.Score;
                case 'e':
                case 'f':
                    return ActionItems.Map;
                case 'i':
                case 'j':
                    return ActionItems.Sound;
                case 'g':
                case 'k':
                case 'o':
                case 'r':
                    return ActionItems.Visual;
                case 'm':
                    return ActionItems.ER;
                case 'p':
                    return ActionItems.Mixed;
                case 's':
                    return ActionItems.Serial;
            }
            return ActionItems.Book;
        }

        private string ElementValue(int i)
        {
            // Clamping means an element lying past the end of aData yields a shorter or empty
            // string instead of throwing.
            int iStart = Math.Min(lPositions[i][0], aData.Length);
            return new string(aData, iStart, Math.Min(lPositions[i][1], aData.Length - iStart));
        }

        private void ShowData()
        {
            objTable.ClearItems();
            for (int i = 0; i < lPositions.Count; i++)
            {
                // Builds two-digit labels: {18, 4} shows "18-21", {22, 1} shows "22", and {1, 4}
                // shows "01-04".
                string sPos = lPositions[i][0].ToString("00") + (lPositions[i][1] > 1 ? "-" + (lPositions[i][0] + lPositions[i][1] - 1).ToString("00") : "");
                objTable.Add(new TObject(sPos, lNames[i], ElementValue(i), null, null, null, null, null, null, null));
            }
            // Rebuilt from aData on every change, so the table and the whole-field text always
            // show the same data.
            txtData.StringValue = new string(aData);
        }

        void TblElements_Activated(object sender, EventArgs e)
        {
            // Activation copies the chosen row's current element into txtValue for editing.
            // Nothing happens when no row is selected.
            if (tblElements.SelectedRow > -1)
                txtValue.StringValue = ElementValue((int)tblElements.SelectedRow);
        }

        void TxtValue_Changed(object sender, EventArgs e)
        {
            int iRow = (int)tblElements.SelectedRow;
            if (iRow < 0)
                return;
            // Spaces become backslashes, and short input is padded to the element's length, so
            // "ab" in a four-position element gains two trailing backslashes. Characters beyond
            // the length are dropped by the loop bound.
            string sValue = txtValue.StringValue.Replace(' ', '\\').PadRight(lPositions[iRow][1], '\\');
            // The loop also stops at the end of aData, so an element reaching past it is only
            // partly written.
            for (int i = 0; i < lPositions[iRow][1] && lPositions[iRow][0] + i < aData.Length; i++)
                aData[lPositions[iRow][0] + i] = sValue[i];
            ShowData();
        }

        void TxtData_Changed(object sender, EventArgs e)
        {
            // Spaces become backslashes. Shorter text is padded back to the current length, and
            // longer text makes aData grow, so the array never shrinks.
            aData = txtData.StringValue.Replace(' ', '\\').PadRight(aData.Length, '\\').ToCharArray();
            ShowData();
        }

        void CmdSave_Activated(object sender, EventArgs e)
        {
            NSTextView objEdit = MarcEditor_Window.EditForm;
            // Builds the "=tag  data" shape from which LoadData strips six characters.
            string sField = "=" + gfield + "  " + new string(aData);
            // Splitting on '\n' alone leaves any '\r' on its line, and the join below puts the
            // text back unchanged except for this field.
            List<string> lLines = new List<string>(objEdit.Value.Split('\n'));
            int iCaret = (int)objEdit.SelectedRanges.GetItem<NSValue>(0).RangeValue.Location;
            // The caret's line is the count of '\n' before it. A caret at 4 in "A\nB\nC" sees
            // "A\nB\n", which splits into three parts, so the line is 2.
            int iLine = objEdit.Value.Substring(0, Math.Min(iCaret, objEdit.Value.Length)).Split('\n').Length - 1;
            if (bEdit)
            {
                lLines[iLine] = sField;
            }
            else
            {
                // The record around the caret: the lines between blank lines. An 008 replaces the
                // one there; otherwise the field goes in tag order.
                int iFirst = iLine;
                while (iFirst > 0 && lLines[iFirst - 1].Trim().Length > 0)
                    iFirst--;
                int iInsert = iFirst;
                while (iInsert < lLines.Count && lLines[iInsert].Trim().Length > 0)
                {
                    // The tag is the three characters after '=', upper-cased. Lines that do not
                    // start with '=' get "", which sorts before every tag, so the scan passes over
                    // them.
                    string sTag = lLines[iInsert].Length > 3 && lLines[iInsert][0] == '=' ? lLines[iInsert].Substring(1, 3).ToUpper() : "";
                    if (sTag == gfield && gfield == "008")
                        break;
                    // LDR counts as "000", so nothing is placed before the leader. Inserting 006
                    // among LDR, 001, 005 and 007 passes 001 and 005, stops at 007, and puts the
                    // field before it.
                    if (string.CompareOrdinal(sTag == "LDR" ? "000" : sTag, gfield) > 0)
                        break;
                    iInsert++;
                }
                // If the scan ran off the end of the text, iInsert equals the line count and
                // Insert appends the field.
                if (iInsert < lLines.Count && lLines[iInsert].StartsWith("=008") && gfield == "008")
                    lLines[iInsert] = sField;
                else
                    lLines.Insert(iInsert, sField);
            }
            objEdit.Value = string.Join("\n", lLines);
            // Flags the editor text as changed before this window closes.
            MarcEditor_Window.txt_change = true;
            Close();
        }
    }
}
