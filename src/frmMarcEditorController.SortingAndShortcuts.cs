/*
 * Menu handlers for the MARC editor window: transliteration, field sorting within records, record
 * ordering, bulk edits (generic LDR insertion, paired ISBN-13 creation, HTML entity replacement,
 * ISBD punctuation cleanup, {lcub}/{rcub} repair), tool windows, plug-ins and the open-recent
 * list. Most editing handlers follow one path: save the editor's text to a temp file with
 * SaveFile, run one meedit60 method on that path with pEncoding, and pass the files to
 * SetSpecialUndo when a result comes back. Dialog handlers build a controller, link it back to
 * this editor and show it. When bTask is set, two handlers hand a task string to pTEditor instead
 * of editing, then close the window. Recent files live in openrecent.txt under the config path;
 * SaveOpenRecent writes it and ProcessOpenRecent reads it into five menu items.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Text;
using System.Linq;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

using Mac_MarcEdit;
using Interfaces;

using Foundation;
using AppKit;




namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : AppKit.NSWindowController, Interfaces.IHost
    {
        #region Menu_Clicked

        /// <summary>
        /// Opens the transliteration window for Ukrainian to Latin. When the editor is non-empty,
        /// its text is read with GetTextFromEditor. Any exception there is swallowed and leaves
        /// input empty, so the window then opens blank. With text, the window is shown and LoadData
        /// receives the text. Without it, the window is centered first and shown with nothing
        /// loaded. The other transliteration handlers below follow this shape and differ only in
        /// gTranType.
        /// </summary>
        private void FromUkrainianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            // An empty editor and a failed read both reach this branch, since input keeps its
            // initial empty string.
            if (string.IsNullOrEmpty(input))
            {
                // gEditor links the transliteration window back to this editor, and gTranType
                // fixes the direction before the window is shown.
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.ukrainian2latin, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                // In this branch the window is not centered, and LoadData is called only after
                // ShowWindow.
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.ukrainian2latin, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the latin2russion transliteration type.
        /// </summary>
        private void ToRussianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.latin2russion, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.latin2russion, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the russian2latin transliteration type.
        /// </summary>
        private void FromRussianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.russian2latin, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.russian2latin, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the latin2bulgarian transliteration type.
        /// </summary>
        private void ToBulgarianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.latin2bulgarian, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.latin2bulgarian, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the bulgarian2latin transliteration type.
        /// </summary>
        private void FromBulgarianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.bulgarian2latin, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.bulgarian2latin, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the latin2belorussian transliteration
        /// type.
        /// </summary>
        private void ToBelorussianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.latin2belorussian, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.latin2belorussian, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the belorussian2latin transliteration
        /// type.
        /// </summary>
        private void FromBelorussianMenu_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.belorussian2latin, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.belorussian2latin, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Asks for a list of tags and expands it into single tags. The list is stored as the
        /// customsort setting and passed to SortCustomFields over a saved copy of the editor. An
        /// empty or all-blank reply returns before anything is saved. The prompt calls these fields
        /// to exclude, and that same list is what SortCustomFields receives.
        /// </summary>
        private void MnuRecordSortWithinCustom_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            string tempFileName = "";
            string sortedFile;
            string[] fieldsToSort;
            List<string> fields = new List<string>();
            string pField = oHelper.InputBox(this.Window, "Fields to Exclude", "Enter fields to exclude. Ranges can be represented as 000-100, multiple fields delimited with a comma.  Example: 001,010-100", "");
            if (pField.Trim().Length == 0)
            {
                return;
            }

            // Each comma-separated entry is either a single tag, kept exactly as typed with no
            // trimming or padding, or a start-end range. For example, "001,010-012" yields 001,
            // 010, 011 and 012. Empty entries from doubled commas are skipped.
            foreach (string field in pField.Split(",".ToCharArray()))
            {
                if (!string.IsNullOrEmpty(field))
                {
                    if (field.IndexOf("-") == -1)
                    {
                        fields.Add(field);
                    }
                    else
                    {
                        // Only the first two pieces around "-" are used, so "010-020-030" reads as
                        // 010 to 020. A start written as "ldr" in any case is read as 000.
                        string[] ranges = field.Split("-".ToCharArray());
                        string sStart = ranges[0];
                        string sEnd = ranges[1];

                        if (sStart.ToLower() == "ldr")
                        {
                            sStart = "000";
                        }

                        // A range with a non-numeric end, including an end written as "ldr", is
                        // dropped without a message. A start above the end adds nothing, since the
                        // loop runs zero times.
                        if (oHelper.IsNumeric(sStart) && oHelper.IsNumeric(sEnd))
                        {
                            // Tag 000 is written as "LDR", so "ldr-003" yields LDR, 001, 002
                            // and 003.
                            for (int i = Convert.ToInt32(sStart); i <= Convert.ToInt32(sEnd); i++)
                            {
                                if (i == 0)
                                {
                                    fields.Add("LDR");
                                }
                                else
                                {
                                    // Padding restores three digits because Convert.ToInt32 drops
                                    // leading zeros: "010" becomes 10 and is written out again as
                                    // "010".
                                    fields.Add(i.ToString().PadLeft(3, '0'));
                                }
                            }
                        }
                    }
                }
            }
            // The meedit60 object is created without an encoding, and the editor's pEncoding is
            // set on it before the sort runs.
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);
            tempFileName = oHelper.GenerateTempFile();
            // The sort is given the path of this saved copy, not the path of the loaded file.
            this.SaveFile(tempFileName, false, false);
            string[] oSortData = new string[fields.Count];
            fields.CopyTo(oSortData);
            mEdit.FileEncoding = pEncoding;
            fieldsToSort = oSortData;
            // The list is joined with ";" and saved under settings/customsort before the sort
            // runs, so it is stored even when the sort returns nothing.
            string sortList = string.Join(";", fieldsToSort);
            cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "customsort", sortList);
            sortedFile = mEdit.SortCustomFields(ref tempFileName, ref fieldsToSort);
            // A non-empty returned path counts as success. SetSpecialUndo then gets the saved copy
            // and the sorted file, with a count of 1.
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }

        /// <summary>
        /// Sorts fields within each record across all tags, using two options from the sorting
        /// settings. Both default to "1", and a non-numeric value is also replaced by "1". Each
        /// value is converted to an int and then to a bool, so "0" gives false and any other
        /// number, such as "2", gives true.
        /// </summary>
        private void MnuRecordSortWithinAllFields_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();


            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);
            string tempFileName = "";
            string sortedFile = "";
            string seting = "";
            bool f880order = false;
            bool f880inuse = false;

            cxmlini.GetSettings(oHelper.XMLPath(), "sorting", "f880sort", "1", ref seting);
            if (!oHelper.IsNumeric(seting))
            {
                seting = "1";
            }

            // seting is reused for both reads, so the first value must be converted here, before
            // the second GetSettings call overwrites it. f880order comes from f880sort, and
            // f880inuse from f880sortinfile.
            f880order = Convert.ToBoolean(Convert.ToInt32(seting));

            cxmlini.GetSettings(oHelper.XMLPath(), "sorting", "f880sortinfile", "1", ref seting);
            if (!oHelper.IsNumeric(seting))
            {
                seting = "1";
            }
            f880inuse = Convert.ToBoolean(Convert.ToInt32(seting));

            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            // Unlike the 0xx handler, this call passes the two 880 settings and true as the last
            // argument.
            sortedFile = mEdit.SortFields(ref tempFileName, f880order, f880inuse, true);

            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
            // This confirmation appears whether or not a sorted file came back.
            oHelper.MessageBox(this, "The file has been sorted.", "");
        }

        /// <summary>
        /// Sorts fields with the same save, sort and undo steps as the all-fields handler. The
        /// difference is that all three SortFields flags are false and no confirmation is shown.
        /// </summary>
        private void MnuRecordSortWithin0xxFields_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string sTitleTag = "";

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "title_tag", "245$a", ref sTitleTag);
            sTitleTag = sTitleTag.PadLeft(5);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile;
            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            sortedFile = mEdit.SortFields(ref tempFileName, false, false, false);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }
        /// <summary>
        /// Orders records by a tag and subfield the user types, such as "035$a", through
        /// SortByTitle with the same flags as the title sort. The reply is left-padded with spaces
        /// to five characters, so "35$a" becomes " 35$a", and a longer reply is kept whole.
        /// </summary>
        private void MnuRecordOrderCustom_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile;
            mEdit.FileEncoding = pEncoding;
            string customtag = oHelper.InputBox(this.Window, "Custom Record Order Sort", "Enter Custom Sort field (i.e. 035$a", "");
            customtag = customtag.PadLeft(5);
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            sortedFile = mEdit.SortByTitle(ref tempFileName, customtag, true, false);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }
        /// <summary>
        /// Orders records by the title_tag setting, "245$a" by default, padded to five characters
        /// as in the custom order handler.
        /// </summary>
        private void MnuRecordOrderTitle_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            string sTitleTag = "";
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "title_tag", "245$a", ref sTitleTag);
            sTitleTag = sTitleTag.PadLeft(5);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile;
            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            sortedFile = mEdit.SortByTitle(ref tempFileName, sTitleTag, true, false);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }

        /// <summary>
        /// Orders records by the control_tag setting, "001" by default. Unlike the other ordering
        /// handlers, the value is passed as stored, with no padding.
        /// </summary>
        private void MnuRecordOrderControlNumber_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string sControlTag = "";

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "control_tag", "001", ref sControlTag);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile;

            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            sortedFile = mEdit.SortByControlNumber(ref tempFileName, sControlTag);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }

        /// <summary>
        /// Orders records by the call_tag setting, "090$a" by default, padded to five characters
        /// and passed to SortByCall.
        /// </summary>
        private void MnuRecordOrderCallNumber_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string sCallTag = "";

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "call_tag", "090$a", ref sCallTag);
            sCallTag = sCallTag.PadLeft(5);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile = "";

            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);

            sortedFile = mEdit.SortByCall(ref tempFileName, sCallTag);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }

        /// <summary>
        /// Orders records through SortByAuthor. It receives both author_tag ("1xx$a" by default)
        /// and title_tag ("245$a" by default), each padded to five characters.
        /// </summary>
        private void MnuRecordOrderAuthor_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string sTitleTag = "";
            string sAuthorTag = "";

            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "title_tag", "245$a", ref sTitleTag);
            sTitleTag = sTitleTag.PadLeft(5);
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "author_tag", "1xx$a", ref sAuthorTag);
            sAuthorTag = sAuthorTag.PadLeft(5);

            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);

            string tempFileName = "";
            string sortedFile = "";
            mEdit.FileEncoding = pEncoding;
            tempFileName = oHelper.GenerateTempFile();
            this.SaveFile(tempFileName, false, false);
            sortedFile = mEdit.SortByAuthor(ref tempFileName, sAuthorTag, sTitleTag);
            if (sortedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, tempFileName, sortedFile);
            }
        }

        /// <summary>
        /// Inserts a generic leader through LDR_AddField. The prompt offers a default leader, and
        /// an empty or null reply cancels with a message before any temp file is made. DoEvents
        /// runs after the prompt and again before the final message.
        /// </summary>
        private void MnuEditShortcutsFieldInsertGenericLDR_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string use_this_record = oHelper.InputBox(this.Window, "Insert Missing LDRs", "Generic LDR to be inserted: =LDR  00000nam  2200000   4500", "=LDR  00000nam  2200000   4500");


            oHelper.DoEvents();

            if (string.IsNullOrEmpty(use_this_record))
            {
                oHelper.MessageBox(this, "Operation has been cancelled");
                return;
            }

            string sTempFile = oHelper.GenerateTempFile();

            this.SaveFile(sTempFile, false, false);
            int nReported = 0;
            // Here the meedit60 object is created with pEncoding rather than having FileEncoding
            // set afterwards. sTempFile is passed by ref, so the path checked and deleted below is
            // whatever the call leaves in it. nReported receives the number of records reported.
            string sReturnedFile = oHelper.CreateMEditObject(this.pEncoding).LDR_AddField(ref sTempFile, ref use_this_record, ref nReported);

            // Undo is recorded only when at least one record was reported. Otherwise the temp
            // copy, and the returned file when there is one, are deleted. The completion message
            // is shown in both cases.
            if (nReported > 0 && sTempFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, nReported, sTempFile, sReturnedFile);
            }
            else
            {
                if (sReturnedFile.Length > 0)
                {
                    System.IO.File.Delete(sTempFile);
                    System.IO.File.Delete(sReturnedFile);
                }
                else
                {
                    System.IO.File.Delete(sTempFile);
                }
            }
            oHelper.DoEvents();
            oHelper.MessageBox(this, "Process has completed.", "");
        }

        /// <summary>
        /// Builds the select-records window for in-editor use, with bool_Delete false, bool_Editor
        /// true and a link back to this editor. If IsChanged returns false, the handler returns
        /// after setting the title, and the window is never loaded or shown.
        /// </summary>
        private void MnuFileExtractSelected_Activated(object sender, EventArgs e)
        {
            frmSelectRecordsController selectedRecordWindow = new frmSelectRecordsController()
            {
                bool_Delete = false,
                bool_Editor = true,
                objEditor = this
            };


            selectedRecordWindow.Window.Title = "MarcEdit Modify Selected Records";
            if (IsChanged(this) == false)
            {
                return;
            }
            // LoadWindow runs before SetText and before record_pointers is read. Loaded_File is
            // also stored on this editor as select_source_file.
            selectedRecordWindow.LoadWindow();
            this.select_source_file = this.Loaded_File;
            selectedRecordWindow.SetText(this.Loaded_File);
            // records_keys is set to the window's record_pointers right after SetText, while the
            // window is still unshown.
            this.records_keys = selectedRecordWindow.record_pointers;
            // When a preview file name is set, the window is given that file and flagged as a
            // preview.
            if (string.IsNullOrEmpty(this.previewed_mrc_file_name) == false)
            {
                selectedRecordWindow.PreviewFile = this.previewed_mrc_file_name;
                selectedRecordWindow.IsPreviewFile = true;
            }
            selectedRecordWindow.Window.Center();
            selectedRecordWindow.ShowWindow(this);
        }

        /// <summary>
        /// Adds an ISBN-13 field next to each chosen field that holds an ISBN-10 in the chosen
        /// subfield. The editor is saved to one temp file, read line by line in pEncoding, and
        /// rewritten to a second temp file. x counts the lines that gained a paired field.
        /// </summary>
        private void MnuEditShortCutISBN13_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            string sDetails = "";
            sDetails = oHelper.InputBox(this.Window, "Paired ISBN", "Creating Paired ISBN-13 for data in field:", "020$a");

            int x = 0;
            // An empty or all-blank reply stops here with a message, before any temp file is
            // created.
            if (sDetails.Trim().Length == 0)
            {
                oHelper.MessageBox(this, "Field/limit data cannot be left blank", "");
                return;
            }
            // Expects "tag$code". For example, "020$a" gives sField "020" and sLimit "a". A value
            // with no "$" is refused.
            string[] sSetting = sDetails.Split("$".ToCharArray());
            if (sSetting.Length < 2)
            {
                oHelper.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
                return;
            }
            string sField = "";
            string sLimit = "";
            // Anything after a second "$" is ignored, since only the first two parts are read.
            sField = sSetting[0];
            sLimit = sSetting[1];

            string strTempFile = oHelper.GenerateTempFile();
            string strTempFile2 = oHelper.GenerateTempFile();

            this.SaveFile(strTempFile, false, false);
            StreamReader sr = new StreamReader(strTempFile, pEncoding, false);
            // The output file is written in the same encoding the saved copy is read in.
            StreamWriter sw = new StreamWriter(strTempFile2, false, pEncoding);
            string sline = "", writeOut = "";
            while (sline != null)
            {
                sline = sr.ReadLine();
                // A blank line ends a record in the mnemonic text and flushes the buffered record
                // to the output. The end of the file (null) flushes it too, after its last line.
                if (sline == null || sline.Length == 0)
                {
                    if (writeOut.Length > 0)
                    {
                        // writeOut already ends with a newline, so WriteLine adds a second one and
                        // records stay separated by a blank line in the output.
                        sw.WriteLine(writeOut);
                        writeOut = "";
                    }
                }
                else
                {
                    // Only lines for the chosen tag are examined. Splitting on "$" leaves the tag
                    // and indicators in s[0], and each later part starts with its subfield code.
                    if (sline.StartsWith("=" + sField))
                    {
                        bool BadISBNConvert = false;
                        bool bFound = false;
                        string[] s = sline.Split("$".ToCharArray());
                        string sNewLine = "";
                        // The new line is rebuilt subfield by subfield. Subfields with other codes
                        // are copied unchanged, and each matching subfield that holds an ISBN-10
                        // is replaced by its ISBN-13 form. A matching subfield without one adds
                        // nothing to the new line.
                        for (int y = 1; y < s.Length; y++)
                        {
                            string sIsbn13 = "";
                            // StartsWith checks the start of the subfield against sLimit, and
                            // Substring(1) then drops one code character before the search.
                            if (s[y].StartsWith(sLimit))
                            {
                                // Matches ten characters, nine digits followed by a digit or X,
                                // which is the ISBN-10 shape, with no digit on either side, so an
                                // ISBN-13 is not taken. Only the first match in the subfield is used.
                                System.Text.RegularExpressions.Regex r = new Regex("(?<![0-9])[0-9]{9}[0-9xX](?![0-9])");
                                System.Text.RegularExpressions.MatchCollection m = r.Matches(s[y].Substring(1));
                                if (m.Count > 0)
                                {
                                    bFound = true;
                                    try
                                    {
                                        string temp = m[0].Value;
                                        // The ISBN-13 keeps the first nine digits of the ISBN-10,
                                        // drops its check character and adds the 978 prefix. A new
                                        // check digit is then computed over these twelve digits.
                                        sIsbn13 = "978" + temp.Substring(0, 9);
                                        int sum = 0;
                                        // Digits at even positions weigh 1 and odd positions weigh
                                        // 3. For example, ISBN-10 0306406152 gives 978030640615;
                                        // the weighted sum is 93, 93 mod 10 is 3, and 10 minus 3
                                        // gives check digit 7, so the result is 9780306406157. A
                                        // remainder of 0 keeps 0 as the check digit.
                                        for (int z = 0; z < sIsbn13.Length; z++)
                                        {
                                            if (z % 2 == 0)
                                            {
                                                sum += Convert.ToInt32(sIsbn13[z].ToString());
                                            }
                                            else
                                            {
                                                sum += Convert.ToInt32(sIsbn13[z].ToString()) * 3;
                                            }
                                        }
                                        sum %= 10;
                                        if (sum != 0)
                                        {
                                            sum = 10 - sum;
                                        }
                                        sNewLine += "$" + sLimit + sIsbn13 + sum.ToString();
                                    }
                                    catch
                                    {
                                        // A failed conversion marks the whole line, so no paired
                                        // field is added for it even if another subfield
                                        // converted.
                                        BadISBNConvert = true;
                                    }
                                }
                            }
                            else
                            {
                                sNewLine += "$" + s[y];
                            }
                        }
                        sNewLine = s[0] + sNewLine;
                        // The rebuilt line is placed right after the original line, which stays
                        // unchanged, and both go into the same buffered record. x rises once per
                        // line, however many subfields converted.
                        if ((bFound == true) && (BadISBNConvert == false))
                        {
                            sline = sline + Environment.NewLine + sNewLine;
                            x++;
                        }
                    }
                    // A whitespace-only line is not buffered, so it neither ends a record nor
                    // reaches the output.
                    if (sline.Trim().Length > 0)
                    {
                        writeOut += sline + Environment.NewLine;
                    }
                }
            }
            sr.Close();
            sw.Close();
            // Undo is set only when at least one pair was added. The message reports the count in
            // every case, including 0.
            if (x > 0)
            {
                oHelper.SetSpecialUndo(this, x, strTempFile, strTempFile2);
            }
            oHelper.MessageBox(this, "ISBN-13 Fields Created: " + x.ToString(), "");
        }

        /// <summary>
        /// Opens the custom report window, with this editor as pCaller.
        /// </summary>
        private void MnuReportsCustomReporting_Activated(object sender, EventArgs e)
        {
            frmCustomReportController frmCustomReport1 = new frmCustomReportController() { pCaller = this };
            frmCustomReport1.Window.Center();

            frmCustomReport1.ShowWindow(this);
        }

        /// <summary>
        /// Replaces HTML-style character references through ReplaceNRCNotations over a saved copy.
        /// When bTask is set, no data is edited: the REPLACEHTMLENTITIES command is handed to
        /// pTEditor with pTaskIndex, and this window closes.
        /// </summary>
        internal void MnuEditShortCutsReplaceHTMLEntities_Activated(object sender, EventArgs e)
        {
            if (bTask == true)
            {
                string sValue = "REPLACEHTMLENTITIES";
                this.pTEditor.SetTask(sValue, pTaskIndex);
                this.Close();
                return;
            }
            helpers oHelper = new helpers();
            string tempFile = "";
            tempFile = oHelper.GenerateTempFile();
            this.SaveFile(tempFile, false, false);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);
            mEdit.FileEncoding = pEncoding;

            string returnedFile = "";
            int count = 0;
            bool bFound = false;
            // bFound reports whether any entity was seen, and count receives the number passed on
            // to SetSpecialUndo.
            returnedFile = mEdit.ReplaceNRCNotations(tempFile, ref bFound, ref count, true);

            // Undo is set only when something was found and a file came back. Otherwise the temp
            // copy, and the returned file when there is one, are deleted. The message below
            // depends on bFound alone.
            if (bFound == true && returnedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, count, tempFile, returnedFile);
            }

            else
            {
                if (returnedFile.Length > 0)
                {
                    System.IO.File.Delete(tempFile);
                    System.IO.File.Delete(returnedFile);
                }
                else
                {
                    System.IO.File.Delete(tempFile);
                }
            }

            if (bFound == true)
            {
                oHelper.MessageBox(this, "HTML Entities in the following formats: &#[0-9];, &#x[0-9A-F];,&entity; have been replaced.");
            }
            else
            {
                oHelper.MessageBox(this, "No Entities were identified so no changes were made.");
            }
        }

        /// <summary>
        /// Cleans ISBD punctuation using the rules in remove_isbd_punc.txt under the config path.
        /// If the file is missing, it is extracted from the embedded resources. Any failure there
        /// is ignored and is caught by the existence check after the optional edit step.
        /// </summary>
        internal void MnuEditShortcutCleanISBD_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            try
            {
                if (File.Exists(oHelper.ConfigPath() + "remove_isbd_punc.txt") == false)
                {
                    try
                    {
                        oHelper.ExtractEmbeddedResource(oHelper.ConfigPath(), "Mac_MarcEdit", new string[] { "remove_isbd_punc.txt" });
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // When the user agrees, the rules file is opened in the system's default handler for
            // its file type.
            if (oHelper.MessageBox(this, "Would you like to Update the ISBD Punctuation Rules before Processing?", "ISBD Punctuation Cleanup", true) == true)
            {
                System.Diagnostics.Process rulesEdit = new System.Diagnostics.Process();
                rulesEdit.StartInfo.FileName = oHelper.ConfigPath() + "remove_isbd_punc.txt";
                rulesEdit.StartInfo.UseShellExecute = true;
                // The default handler returns at once, so an alert waits until the user has saved
                // the rules, and they are read only after that.
                rulesEdit.Start();
                oHelper.MessageBox(this, "Save your changes to the ISBD Punctuation Rules, then click OK to continue Processing.", "ISBD Punctuation Cleanup");
            }

            // The file is checked again here because extraction may have failed silently.
            if (File.Exists(oHelper.ConfigPath() + "remove_isbd_punc.txt") == false)
            {
                oHelper.MessageBox(this, "Config file: " + oHelper.ConfigPath() + "remove_isbd_punc.txt\nwas not found...stopping");
                return;
            }

            // Outside task mode the rules are applied now. In task mode, the command and the rules
            // file name, joined by a tab, go to pTEditor and the window closes.
            if (bTask == false)
            {
                ProcessCleanISBDCharacters("remove_isbd_punc.txt");
            }
            else
            {
                string sValue = "CLEANISBDCHARACTERS" + "\t" + "remove_isbd_punc.txt";
                this.pTEditor.SetTask(sValue, pTaskIndex);
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Loads the tab-separated rules into a table keyed by field, then runs CleanISBDCharaters
        /// over a saved copy of the editor and reports the count. The rules are read as UTF-8 from
        /// the config path joined with sValue. The method returns true whenever it reaches its end;
        /// exceptions from opening the file or cleaning are not caught here.
        /// </summary>
        internal bool ProcessCleanISBDCharacters(string sValue, bool IsTask = false, bool bSilent = false)
        {
            helpers oHelper = new helpers();
            Hashtable file_options = new Hashtable();
            StreamReader sr = new StreamReader(oHelper.ConfigPath() + sValue, System.Text.Encoding.UTF8, false);
            string currentLine = "";
            while (sr.Peek() > -1)
            {
                currentLine = sr.ReadLine();
                // Rule lines are tab-separated as field, regex pattern and replacement. Blank
                // lines, lines starting with "#" and lines with fewer than three parts are
                // skipped, as a task skips them.
                if ((currentLine.Trim().Length > 0) && (currentLine.StartsWith("#") == false))
                {
                    if (currentLine.Split("\t".ToCharArray()).Length > 2)
                    {
                        // Each rule is stored as a regular expression with its replacement, and
                        // any parts after the third are ignored.
                        string[] s = currentLine.Split("\t".ToCharArray());

                        meedit60.meedit60.ISBD_Options opts = new meedit60.meedit60.ISBD_Options();
                        opts.IsRegEx = true;
                        opts.spattern = s[1];
                        opts.sreplacement = s[2];

                        // Rules for the same field share one list, kept in file order. For
                        // example, two rule lines for "245" give one "245" entry holding two
                        // options, with the earlier line first.
                        if (!file_options.ContainsKey(s[0]))
                        {
                            List<meedit60.meedit60.ISBD_Options> options = new List<meedit60.meedit60.ISBD_Options>();
                            options.Add(opts);
                            file_options.Add(s[0], options);
                        }
                        else
                        {
                            List<meedit60.meedit60.ISBD_Options> options = (List<meedit60.meedit60.ISBD_Options>)file_options[s[0]];

                            options.Add(opts);
                            file_options[s[0]] = options;
                        }
                    }
                }
            }

            sr.Close();
            string tempfileName = "";
            tempfileName = oHelper.GenerateTempFile();
            this.SaveFile(tempfileName, false, false);
            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);
            mEdit.FileEncoding = pEncoding;

            string returnedFile = "";
            int nCleaned = 0;
            bool bFound = false;
            // bFound reports whether anything changed, and nCleaned receives the count shown as
            // changed characters.
            returnedFile = mEdit.CleanISBDCharaters(tempfileName, file_options, ref bFound, ref nCleaned, true);

            // Undo is set only when a change was found and a file came back. Otherwise the temp
            // copy, and the returned file when there is one, are deleted.
            if (bFound == true && returnedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, returnedFile, tempfileName);
            }
            else
            {
                if (returnedFile.Length > 0)
                {
                    System.IO.File.Delete(returnedFile);
                    System.IO.File.Delete(tempfileName);
                }
                else
                {
                    System.IO.File.Delete(tempfileName);
                }
            }


            // The message is skipped only when bSilent and IsTask are both true. Either one alone
            // still shows it.
            if (bSilent == false || IsTask == false)
                if (bFound == true)
                {
                    oHelper.MessageBox(this, "Defined ISBD Characters have been cleaned.\nReported Changed Characters: " + nCleaned.ToString(), "");
                }
                else
                {
                    oHelper.MessageBox(this, "No ISBD Characters were identified in the file.", "");
                }
            return true;
        }

        /// <summary>
        /// Repairs {lcub} and {rcub} mnemonics through FixLeftRightParen over a saved copy. It
        /// follows the same undo-or-delete steps as the ISBD cleanup, then reports whether any
        /// pairs were found.
        /// </summary>
        private void MnuEditShortCutMnemonicErrors_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            string strTempFile = "";

            strTempFile = oHelper.GenerateTempFile();
            this.SaveFile(strTempFile, false, false);

            meedit60.meedit60 mEdit = oHelper.CreateMEditObject(null);
            mEdit.FileEncoding = pEncoding;
            string returnedFile = "";
            bool bFound = false;
            returnedFile = mEdit.FixLeftRightParen(strTempFile, ref bFound, true);
            if (bFound == true && returnedFile.Length > 0)
            {
                oHelper.SetSpecialUndo(this, 1, returnedFile, strTempFile);
            }
            else
            {
                if (returnedFile.Length > 0)
                {
                    System.IO.File.Delete(returnedFile);
                    System.IO.File.Delete(strTempFile);
                }
                else
                {
                    System.IO.File.Delete(strTempFile);
                }
            }

            if (bFound == true)
            {
                oHelper.MessageBox(this, "The process encountered and modified {lcub} and {rcub} values and have made the requested modifications.", "");
            }
            else
            {
                oHelper.MessageBox(this, "No {lcub}/{rcub} pairs were identified so no changes were made.", "");
            }
        }

        #endregion

        #region Status Bar
        private void REdit_DidChangeSelection(object sender, EventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the latin2arabic transliteration type.
        /// </summary>
        private void MnuToolsTransliterateToArabic_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";

           
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.latin2arabic, gEditor = this };
                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.latin2arabic, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }







        /// <summary>
        /// Same flow as FromUkrainianMenu_Activated, with the arabic2latin transliteration type.
        /// </summary>
        private void MnuToolsTransliterateFromArabic_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            string input = "";
            string ldr = "";

           
            if (this.rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref input, ref ldr, this.rEdit, true);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(input))
            {
                frmTransliterateController frmTransliterateController1 = new frmTransliterateController(){gTranType = frmTransliterateController.Transliterate_Type.arabic2latin, gEditor = this };

                frmTransliterateController1.Window.Center();
                frmTransliterateController1.ShowWindow(this);
            }
            else
            {

                frmTransliterateController frmTransliterateController1 = new frmTransliterateController() { gTranType = frmTransliterateController.Transliterate_Type.arabic2latin, gEditor = this };

                frmTransliterateController1.ShowWindow(this);
                frmTransliterateController1.LoadData(input);
            }
        }

        /// <summary>
        /// Opens the virtual keyboard window, centered, with this editor passed to ShowWindow.
        /// </summary>
        private void MnuEditVirtualKeyboard_Activated(object sender, EventArgs e)
        {


            virtualkeyboardController virtualkeyboardController1 = new virtualkeyboardController();
            virtualkeyboardController1.Window.Center();
            virtualkeyboardController1.ShowWindow(this);
        }

        /// <summary>
        /// Opens the holdings update window. FrmG links it back to this editor before LoadWindow,
        /// and the "[MarcEditor]" option is set after loading and before showing.
        /// </summary>
        private void MnuOCLCHoldingsData_Activated(object sender, EventArgs e)
        {
            frmOCLCUpdateHoldingsController frmOCLCUpdateHoldingsController = new frmOCLCUpdateHoldingsController();
            frmOCLCUpdateHoldingsController.Window.Center();
            frmOCLCUpdateHoldingsController.FrmG = this;
            frmOCLCUpdateHoldingsController.LoadWindow();
            frmOCLCUpdateHoldingsController.SetWindowOptions("[MarcEditor]");
            frmOCLCUpdateHoldingsController.ShowWindow(this);
        
       
        }

        /// <summary>
        /// Opens the WorldCat upload window with false as the second SetWindowOptions argument.
        /// MnuOCLCLocalBibData_Activated opens the same window with true, which is the only
        /// difference between the two handlers.
        /// </summary>
        private void MnuOCLCMasterWorldCatData_Activated(object sender, EventArgs e)
        {
            frmOCLCUploadBib2WorldCatController frmOCLCUploadBib2WorldCatController1 = new frmOCLCUploadBib2WorldCatController() { FrmG = this };

            frmOCLCUploadBib2WorldCatController1.Window.Center();
            frmOCLCUploadBib2WorldCatController1.LoadWindow();
            frmOCLCUploadBib2WorldCatController1.SetWindowOptions("[MarcEditor]", false);
            frmOCLCUploadBib2WorldCatController1.ShowWindow(this);
        }

        /// <summary>
        /// Same steps as MnuOCLCMasterWorldCatData_Activated, but passes true as the second
        /// SetWindowOptions argument.
        /// </summary>
        private void MnuOCLCLocalBibData_Activated(object sender, EventArgs e)
        {
            frmOCLCUploadBib2WorldCatController frmOCLCUploadBib2WorldCatController1 = new frmOCLCUploadBib2WorldCatController() { FrmG = this };

            frmOCLCUploadBib2WorldCatController1.Window.Center();
            frmOCLCUploadBib2WorldCatController1.LoadWindow();
            frmOCLCUploadBib2WorldCatController1.SetWindowOptions("[MarcEditor]", true);
            frmOCLCUploadBib2WorldCatController1.ShowWindow(this);
        }

       

        /// <summary>
        /// Opens the expression store window, centered.
        /// </summary>
        private void MnuToolsExpressionStore_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
           frmExpressionStoreController frmExpressionStoreController1 = new frmExpressionStoreController();
            frmExpressionStoreController1.Window.Center();
            frmExpressionStoreController1.ShowWindow(this);
        }

       
        #region Plugins

        /// <summary>
        /// Runs a plug-in chosen from a menu. The menu item's ToolTip is the key into
        /// helpers.domains, whose entry is a plugin_funct that carries the assembly. A failure in
        /// casting the sender, in the lookup or in casting the entry is shown with its message, and
        /// nothing runs.
        /// </summary>
        private void Item_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            System.Reflection.Assembly plugin = null;
            try
            {
                NSMenuItem mnuSender = (NSMenuItem)sender;
                plugin = ((helpers.plugin_funct)helpers.domains[mnuSender.ToolTip]).assembly;
            }
            catch (Exception ex)
            {
                oHelper.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + ex.Message);
                return;
            }

            oHelper.RunPlugin(plugin, this);
        }
       
        #endregion


        /// <summary>
        /// Opens the clustering tools window, centered.
        /// </summary>
        private void MnuToolsClusteringTools_Activated(object sender, EventArgs e)
        {
            frmClusteringController frmClusteringController1 = new frmClusteringController();
            frmClusteringController1.Window.Center();
            frmClusteringController1.ShowWindow(this);
        }

        /// <summary>
        /// Opens the plug-in manager window, centered.
        /// </summary>
        private void MnuPluginPluginManager_Activated(object sender, EventArgs e)
        {
            frmPluginManagerController frmPluginManagerController1 = new frmPluginManagerController();
            frmPluginManagerController1.Window.Center();
            frmPluginManagerController1.ShowWindow(this);
        }

        #region OpenRecent
        /// <summary>
        /// Moves sfilename to the top of openrecent.txt and keeps at most four other entries, so
        /// the file holds five names at most. For example, with A, B, C, D, E, F stored and B
        /// opened, the file becomes B, A, C, D, E. An existing empty file is left unchanged, and
        /// read or write failures are ignored.
        /// </summary>
        private void SaveOpenRecent(string sfilename)
        {
            helpers oHelper = new helpers();
            if (System.IO.File.Exists(oHelper.ConfigPath() + "openrecent.txt"))
            {
                try
                {
                    string[] recents = System.IO.File.ReadAllLines(oHelper.ConfigPath() + "openrecent.txt");
                    if (recents.Length > 0)
                    {
                        ArrayList update = new ArrayList();
                        update.Add(sfilename);
                        int i = 0;
                        foreach (string rec in recents)
                        {
                            // An entry equal to sfilename is skipped so a reopened file is not
                            // listed twice. The comparison is exact and case-sensitive, and only
                            // copied entries count toward the four.
                            if (rec != sfilename)
                            {
                                update.Add(rec);
                                i++;
                            }
                            if (i == 4) { break; }
                        }

                        try
                        {
                            System.IO.File.WriteAllLines(oHelper.ConfigPath() + "openrecent.txt", (string[])update.ToArray(typeof(string)));
                        }
                        catch { }
                    }
                }
                catch { }
            }
            else
            {
                // With no list yet, a new file is created holding only this name.
                System.IO.File.WriteAllLines(oHelper.ConfigPath() + "openrecent.txt", new string[] { sfilename });
            }
        }

        /// <summary>
        /// Fills the five OpenRecentItem menu slots from openrecent.txt. Each shown item is
        /// recorded in objRecentList under its Handle string with the full path, titled with just
        /// the file name, unhidden, and wired to OpenRecentItem_Activated. Any exception stops the
        /// filling and is ignored.
        /// </summary>
        private void ProcessOpenRecent() 
        {
            helpers oHelper = new helpers();
            if (System.IO.File.Exists(oHelper.ConfigPath() + "openrecent.txt"))
            {
                try
                {
                    string[] recents = System.IO.File.ReadAllLines(oHelper.ConfigPath() + "openrecent.txt");
                    if (recents.Length > 0)
                    {
                        int i = 1;
                        foreach (string rec in recents)
                        {
                            // Blank entries and paths that no longer exist are skipped without
                            // using a slot. Slots therefore fill in order from the first five
                            // files that exist, and later entries match no case and are left out.
                            if (rec.Trim().Length > 0 && System.IO.File.Exists(rec))
                            {
                                switch (i)
                                {
                                    case 1:
                                        objRecentList.Add(OpenRecentItem1.Handle.ToString(), rec);
                                        OpenRecentItem1.Title = System.IO.Path.GetFileName(rec);
                                        OpenRecentItem1.Hidden = false;
                                        OpenRecentItem1.Activated += OpenRecentItem_Activated;
                                        break;
                                    case 2:
                                        objRecentList.Add(OpenRecentItem2.Handle.ToString(), rec);
                                        OpenRecentItem2.Title = System.IO.Path.GetFileName(rec);
                                        OpenRecentItem2.Hidden = false;
                                        OpenRecentItem2.Activated += OpenRecentItem_Activated;
                                        break;
                                    case 3:
                                        objRecentList.Add(OpenRecentItem3.Handle.ToString(), rec);
                                        OpenRecentItem3.Title = System.IO.Path.GetFileName(rec);
                                        OpenRecentItem3.Hidden = false;
                                        OpenRecentItem3.Activated += OpenRecentItem_Activated;
                                        break;
                                    case 4:
                                        objRecentList.Add(OpenRecentItem4.Handle.ToString(), rec);
                                        OpenRecentItem4.Title = System.IO.Path.GetFileName(rec);
                                        OpenRecentItem4.Hidden = false;
                                        OpenRecentItem4.Activated += OpenRecentItem_Activated;
                                        break;
                                    case 5:
                                        objRecentList.Add(OpenRecentItem5.Handle.ToString(), rec);
                                        OpenRecentItem5.Title = System.IO.Path.GetFileName(rec);
                                        OpenRecentItem5.Hidden = false;
                                        OpenRecentItem5.Activated += OpenRecentItem_Activated;
                                        break;
                                }
                                i++;
                            }
                        }
                    }
                }
                catch { }
            }
        }
       

        #endregion
    }
}
