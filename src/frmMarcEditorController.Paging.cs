/*
 * Loads a file into an NSTextView and writes it back, using one of three load modes: a full load,
 * a paged load of mnemonic files driven by a table of line ranges, or a truncated preview of large
 * files. RecordCount scans a mnemonic file once and fills File_Positions with a start and end line
 * index for each page. ReadRichTextStream then uses CurrentPage to pick which of those lines to
 * show. CheckChanges stores a page's edits in per-page temp files listed in Page_Table, and the
 * save handler passes them with the loaded file to Consolidate_TempFiles, can compile the result
 * to a MARC file, and resets the shared paging counters. Settings are read from the helpers XML
 * settings file on every call, so a changed setting applies to the next load or save.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AppKit;
using Foundation;
using MarcEdit.Essentials;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{
        #region Function Overrides
        /// <summary>
        /// Loads sfilename into objRich. It sets pEncoding from the file extension, strips a
        /// leading byte order mark, and then either loads all the text or only the first
        /// usePreviewSize characters as a preview. A full load of a mnemonic file shows the whole
        /// file when there is at most one page, and otherwise shows the lines of page CurrentPage.
        /// When MaxPage is already above zero the record count is not run again, so File_Positions
        /// must still hold the page table built for this same file.
        /// </summary>
        private void ReadRichTextStream(NSTextView objRich, string sfilename)
        {
            helpers oHelper = new helpers();
            string s = "";
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "enable_legacy_paging", "0", ref s);

            // When legacy paging is on, all the code below is skipped and the legacy loader does
            // the whole job.
            if (s == "1")
            {
                ReadRichTextStream_Legacy(objRich, sfilename);
                return;
            }

            pbHasRight2Left = false;
            string filename = sfilename.ToLower();
            objRich.Value = "";
            Int32 encoding = 1252;
            // Mnemonic, temp and XML files keep a non-UTF-8 pEncoding chosen earlier, and
            // otherwise use UTF-8 without a byte order mark. .bmrk and .txt files are forced to
            // code page 1252, and every other extension to UTF-8. The choice is stored in
            // pEncoding so the save path writes with the same encoding.
            if (filename.EndsWith(".mrk") || filename.EndsWith(".mrk8") || filename.EndsWith(".tmp") || filename.EndsWith(".xml") || filename.EndsWith(".mrcx"))
            {
                if (pEncoding == null || pEncoding.CodePage == CP_UTF8)
                {
                    encoding = CP_UTF8;
                    pEncoding = new UTF8Encoding(false);
                }
                else
                {
                    encoding = pEncoding.CodePage;
                }
            }
            else if (filename.EndsWith(".bmrk"))
            {
                encoding = 1252;
                pEncoding = Encoding.GetEncoding(encoding);
            }
            else if (filename.EndsWith(".txt"))
            {
                encoding = 1252;
                pEncoding = Encoding.GetEncoding(encoding);
            }
            else
            {
                encoding = CP_UTF8;
                pEncoding = new UTF8Encoding(false);
            }

            long file_size = 0;
            // Only the first byte is checked. 0xEF is the first byte of the UTF-8 byte order mark,
            // and FilterBom is run on the file before its size is measured.
            Stream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            fs.Seek(0, SeekOrigin.Begin);
            Byte[] first = new Byte[1];
            fs.Read(first, 0, 1);
            fs.Close();
            if (first[0] == ((Byte)0xEF))
                oHelper.FilterBom(sfilename);

            // The length is taken after FilterBom has run, so it describes the file as it will
            // actually be read.
            FileStream file_data = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            file_size = file_data.Length;
            file_data.Close();

            string setting = "";
            // usePreview is matched without regard to case. An IsPreview that is already true
            // overrides the setting, and any value other than yes or no also turns preview on.
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "usePreview", "no", ref setting);
            setting = setting.ToLower();
            if (IsPreview == true)
                setting = "yes";

            switch (setting)
            {
                case "yes":
                    IsPreview = true;
                    break;
                case "no":
                    IsPreview = false;
                    break;
                default:
                    IsPreview = true; // default to preview so that we don't bomb MarcEngine
                    break;
            }

            string buffer_size_xml = "";
            // usePreviewSize is a character count. It serves both as the size limit for a full
            // load and as the length of the preview buffer. A non-numeric value falls back to
            // clsGlobal.PREVIEW_BUFFER_SIZE.
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref buffer_size_xml);
            string lpages = clsGlobal.RECORDS_PER_PAGE;
            this.lbTotalPages.StringValue = lpages;

            if (oHelper.IsNumeric(buffer_size_xml, "") == false)
                buffer_size_xml = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();

            // A full load happens when preview is off, when LoadOverride is set, or when the byte
            // size is at or below the buffer size. For example, a 400000-byte file with a size
            // setting of 500000 loads fully even with preview on. IsPreview is then cleared, so
            // WriteRichTextStream later writes the text view itself.
            if (IsPreview == false || LoadOverride == true || file_size <= Convert.ToInt32(buffer_size_xml))
            {
                IsPreview = false;
                try
                {
                    // Block size in bytes for the non-mnemonic path, which is 1048576 bytes, or 1
                    // MiB.
                    Int32 read_buffer = 1048576;
                    Encoding _encoding = Encoding.GetEncoding(encoding);
                    if (oHelper.IsMnemonicFile(sfilename) == true)
                    {
                        // RecordCount rebuilds File_Positions and returns the record total only
                        // when no page count is known yet. Otherwise the stored TotalRecords is
                        // reused, and SetMaxPage is given the records per page and that total
                        // again.
                        if (MaxPage <= 0)
                        {
                            TotalRecords = RecordCount(sfilename, true, Convert.ToInt32(lpages), _encoding);
                            SetMaxPage(Convert.ToInt32(lpages), TotalRecords);
                        }
                        else
                        {
                            SetMaxPage(Convert.ToInt32(lpages), TotalRecords);
                        }
                        StringBuilder sb = new StringBuilder();
                        StreamReader sr = new StreamReader(sfilename, _encoding);
                        // With at most one page, the whole file goes into the view and
                        // File_Positions is emptied. CheckChanges and the save handler read an
                        // empty File_Positions as meaning the file is not paged.
                        if (MaxPage <= 1)
                        {
                            if (sr.CurrentEncoding == System.Text.Encoding.UTF8)
                            {
                                string s_new_str = sr.ReadToEnd();
                                s_new_str = Right2Left(s_new_str);
                                objRich.Value = s_new_str;
                            }
                            else
                            {
                                objRich.Value = sr.ReadToEnd();
                            }
                            File_Positions = new ArrayList();
                        }
                        else
                        {
                            int page_count = Convert.ToInt32(lpages);
                            if (CurrentPage > 0)
                                page_count = Convert.ToInt32(CurrentPage);

                            Page_Positions pp = new Page_Positions();
                            // File_Positions is indexed directly by CurrentPage, so pages are
                            // numbered from zero and CurrentPage must be below
                            // File_Positions.Count.
                            pp = (Page_Positions)File_Positions[Convert.ToInt32(CurrentPage)];

                            string[] lines = File.ReadLines(sfilename, pEncoding).Skip((int)pp.start_position).Take((int)pp.end_position - (int)pp.start_position).ToArray();
                            // The joined lines get a trailing newline, so the last record on the
                            // page ends with a line break like the others.
                            String s_new_str =  string.Join(Environment.NewLine, lines) + Environment.NewLine;
                            if (pEncoding.CodePage == CP_UTF8)
                            {
                                s_new_str = Right2Left(s_new_str);
                                objRich.Value = s_new_str;
                            }
                            else
                            {
                                objRich.Value = s_new_str;
                            }

                        }
                        sr.Close();
                    }
                    else
                    {
                        // Files that are not mnemonic are decoded block by block and appended to
                        // the view. File_Positions is emptied, so the text is handled as one page.
                        Int32 ch_count = 0;
                        File_Positions = new ArrayList();
                        // file_data was closed after its length was read, so it is opened again
                        // to be read in blocks.
                        file_data = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                        Decoder decoder = Encoding.GetEncoding(encoding).GetDecoder();
                        while (file_data.Position != file_data.Length)
                        {

                            byte[] buffer = new byte[read_buffer];
                            string str = "";
                            Int32 bytes_read = file_data.Read(buffer, 0, read_buffer);
                            if (bytes_read > 0)
                            {
                                // Only the bytes read are decoded. A multibyte character split
                                // across a block boundary is kept by the decoder for the next block.
                                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes_read)];
                                str = new string(chars, 0, decoder.GetChars(buffer, 0, bytes_read, chars, 0));
                                objRich.Value = objRich.Value + str;
                                if (ch_count >= 4)
                                {
                                    ch_count = 0;
                                }
                                else
                                {
                                    ch_count = ch_count + 1;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // If any step of the full load throws, the whole file is read again with
                    // pEncoding and replaces whatever the view already holds.
                    StreamReader sr = new StreamReader(sfilename, pEncoding);
                    objRich.Value = sr.ReadToEnd();
                    sr.Close();
                }
                try
                {
                    // file_data may already be closed at this point, and any error from closing it
                    // is ignored.
                    file_data.Close();
                }
                catch { }
            }
            else
            {
                // Preview mode keeps no page table.
                if (File_Positions.Count > 0)
                {
                    File_Positions.Clear();
                }

                StringBuilder sb = new StringBuilder();
                char[] buffer = new char[Convert.ToInt32(buffer_size_xml)];
                StreamReader streamer = new StreamReader(sfilename, pEncoding);
                // Reads at most buffer length minus one characters, and only those read are
                // appended to the text.
                Int32 chars_read = streamer.ReadBlock(buffer, 0, buffer.Length - 1);
                objRich.Value = sb.Append(buffer, 0, chars_read).ToString();
                // IsPreview stays true, so a later save builds the file from the source file and
                // not from the truncated text in the view.
                IsPreview = true;
                streamer.Close();
                try
                {
                    file_data.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts a one-shot timer that clears the status label after 2000 ms; the period of 0
        /// means it fires only once. Each call replaces aTimer with a new timer.
        /// </summary>
        private void SetLabelTimer()
        {
            aTimer = new Timer(CheckLabelTimerStatus);
            aTimer.Change(2000, 0);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the label is changed through InvokeOnMainThread. The
        /// timer was created without a state object, so System.Threading.Timer passes the timer
        /// itself as stateInfo, and it is disposed here after it has fired once.
        /// </summary>
        private void CheckLabelTimerStatus(object stateInfo)
        {
            lbStatus.InvokeOnMainThread(delegate
            {
                lbStatus.StringValue = "";
            });

            ((Timer)stateInfo).Dispose();
        }
        /// <summary>
        /// Overload that also removes the modification file after a full write.
        /// </summary>
        private void WriteRichTextStream(NSTextView objRich, string sfilename)
        {
            WriteRichTextStream(objRich, sfilename, true);
        }
        /// <summary>
        /// Writes the editor's content to sfilename. When preview is off or LoadOverride is set,
        /// the text in the view is normalized for pEncoding and written over the file. Otherwise
        /// the view holds only a preview, so the output is built from gModFile or from a copy of
        /// Loaded_File, or an existing file is moved or normalized into place. ClearMod controls
        /// whether gModFile is deleted or moved.
        /// </summary>
        private void WriteRichTextStream(NSTextView objRich, string sfilename, bool ClearMod)
        {
            helpers oHelper = new helpers();
            string filename = sfilename.ToLower();
            // For mnemonic, temp and XML extensions, a missing or UTF-8 pEncoding becomes UTF-8
            // without a byte order mark, and any other code page is kept.
            if (filename.EndsWith(".mrk") || filename.EndsWith(".mrk8") || filename.EndsWith(".tmp") || filename.EndsWith(".xml") || filename.EndsWith(".mrcx"))
            {
                if (pEncoding == null || pEncoding.CodePage == CP_UTF8)
                {
                    pEncoding = new UTF8Encoding(false);
                }
                else
                {
                    if (pEncoding == null)
                    {
                        pEncoding = new UTF8Encoding(false);
                    }
                    else
                    {
                        int i = pEncoding.CodePage;
                    }
                }
            }

            if (IsPreview == false || LoadOverride == true)
            {
                // FileMode.Create truncates an existing file, so the written text replaces the old
                // content entirely.
                FileStream file_data = new FileStream(sfilename, FileMode.Create, FileAccess.Write, FileShare.Write);
                try
                {
                    StringBuilder sb = new StringBuilder(objRich.Value.Length);
                    StreamWriter file_writer = new StreamWriter(file_data, pEncoding);
                    if (pbHasRight2Left == true)
                    {
                        sb = sb.Replace('\u200E'.ToString(), "").Replace('\u200F'.ToString(), "");
                    }
                    sb.Append(objRich.Value);
                    // The text passes through WrapNormalization for pEncoding before it is
                    // written.
                    file_writer.Write(sb.ToString().WrapNormalization(pEncoding));
                    file_writer.Close();
                }
                catch (Exception)
                {
                    // If the first write throws, the raw view text is written through a new writer
                    // on the same stream.
                    StreamWriter file_writer = new StreamWriter(file_data, pEncoding);
                    file_writer.Write(objRich.Value.WrapNormalization(pEncoding));
                    file_writer.Close();
                }

                file_data.Close();
                // The modification file is deleted only on this full-write path, and only when the
                // caller asks for it.
                if (ClearMod == true)
                {
                    if (gModFile != "")
                    {
                        try
                        {
                            if (File.Exists(gModFile) == true)
                            {
                                File.Delete(gModFile);
                                gModFile = "";
                            }
                        }
                        catch { }
                    }
                }
            }
            else
            {
                string buffer_size_xml = "";
                string tmpfile = "";
                // An edited preview is saved by streaming a source file into sfilename. The source
                // is gModFile when one exists, or otherwise a new temp copy of Loaded_File. The
                // text in the view is not used.
                if (txt_change == true)
                {
                    if (gModFile != "")
                    {
                        tmpfile = gModFile;
                    }
                    else
                    {
                        tmpfile = oHelper.GenerateTempFile();
                        if (File.Exists(Loaded_File) == true)
                        {
                            File.Copy(Loaded_File, tmpfile, true);
                        }
                    }
                    StreamWriter sw = new StreamWriter(sfilename, false, pEncoding);
                    StreamReader sr = new StreamReader(tmpfile, pEncoding);
                    cxmlini.GetSettings(oHelper.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref buffer_size_xml);
                    if (oHelper.IsNumeric(buffer_size_xml, "") == false)
                        buffer_size_xml = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();

                    // Lines are gathered in batches of 1500, and each batch is normalized and
                    // written, so memory use does not grow with the file. For 4000 lines the
                    // writes are 1500 lines, 1500 lines, and a final 1000 from the leftover block.
                    Int32 buffer_size = 1500;

                    Int32 count = 0;
                    StringBuilder sb = new StringBuilder(buffer_size * 10);
                    while (sr.Peek() > -1)
                    {
                        // AppendLine ends every line with Environment.NewLine, whatever line
                        // ending the source used.
                        sb.AppendLine(sr.ReadLine());
                        count++;
                        if (count >= buffer_size)
                        {
                            sw.Write(sb.ToString().WrapNormalization(pEncoding));
                            count = 0;
                            sb.Clear();
                        }

                    }
                    // Writes the lines left over after the last full batch.
                    if (sb.Length > 0)
                    {
                        sw.Write(sb.ToString().WrapNormalization(pEncoding));
                    }

                    sr.Close();
                    sw.Close();

                }
                else
                {
                    // With no text change, an existing gModFile is moved over sfilename when
                    // ClearMod is set. File.Move throws if the target exists, so the target is
                    // deleted first.
                    if (gModFile != "" && File.Exists(gModFile) == true)
                    {
                        if (ClearMod == true)
                        {
                            if (File.Exists(sfilename) == true)
                                File.Delete(sfilename);
                            File.Move(gModFile, sfilename);
                        }
                    }
                    else
                    {
                        // Without a modification file, Loaded_File is copied to sfilename through
                        // NormalizeFile only when the paths differ. Saving to the same path leaves
                        // the file as it is.
                        if (Loaded_File != sfilename)
                        {
                            StringNormalizations.NormalizeFile(Loaded_File, sfilename, pEncoding);
                        }
                    }
                }
            }
        }
        #endregion

        #region Cross Thread Calls
        /// <summary>
        /// Counts the records in a file and rebuilds File_Positions, with lpages records on each
        /// page. It also empties Page_Table, so any page temp files listed there are no longer
        /// referenced. For a source that is not a file name, it counts the lines in the text
        /// instead. A null source returns 0 and clears nothing. lpages must not be zero, because it
        /// is used as a modulo divisor.
        /// </summary>
        internal Int64 RecordCount(string source, bool isFileName, long lpages, Encoding read_encoding)
        {

            helpers oHelper = new helpers();
            if (source != null)
            {
                string s = "";
                Byte[] bi_code = new Byte[2];
                string s_prev = "";
                Int64 char_start = 0;
                Int64 char_end = 0;

                File_Positions.Clear();
                Page_Table.Clear();
                string line = source;
                Int64 record_count = 0;
                if (isFileName == true)
                {
                    string strPreview = "";
                    cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditor_enhanced_loading", "1", ref strPreview);

                    Int32 NEWLINE_Type = DetermineNewLine(source, out s);

                    int last_count = 0;

                    frmMarcEditorController.Page_Positions pp = new Page_Positions(-1, -1);
                    strPreview = "1";
                    if (strPreview == "1")
                    {
                        // Starts at -1 so that the first line read gets index 0.
                        Int64 line_index = -1;
                        // Positions recorded here are line indexes, not character offsets.
                        // ReadRichTextStream depends on this when it uses Skip and Take on lines.
                        foreach (var lline in File.ReadLines(source, Encoding.GetEncoding(1252)))
                        {
                            line_index++;

                            line = lline;

                            // A blank line after an open page closes that page only when the
                            // record_count is a multiple of lpages. With lpages 100, pages close
                            // after records 100, 200, and so on. The end index is the blank line
                            // itself, and Take excludes it.
                            if (line.Trim().Length == 0 && pp.start_position > -1)
                            {
                                if (record_count % lpages == 0)
                                {
                                    pp.end_position = line_index;
                                    File_Positions.Add(pp);
                                    pp = new frmMarcEditorController.Page_Positions(-1, -1);
                                }
                            }
                            else
                            {
                                if (!(line.Trim().Length == 0 && pp.start_position == -1))
                                {
                                    // A record starts at a line that begins with =LDR or =000 and
                                    // follows a blank line. s_prev starts out empty, so a leader
                                    // line on the very first line of the file also counts. A
                                    // leader line that follows a non-blank line is not counted as
                                    // a new record.
                                    if (line.Length >= 4 && (line.Substring(0, 4) == "=LDR" || line.Substring(0, 4) == "=000"))
                                    {
                                        if (s_prev.Trim().Length == 0)
                                        {
                                            last_count = last_count + 1;
                                            if (pp.start_position == -1)
                                            {
                                                // Only the first record of each page sets where the
                                                // page starts.
                                                pp.start_position = line_index;
                                            }
                                            record_count = record_count + 1;
                                        }
                                    }
                                }
                            }
                            // The previous line is kept so the next leader line can check that a
                            // blank line came before it.
                            s_prev = line;
                        }
                        // Closes the last, partial page, so trailing records after the last full
                        // page still get a page entry. It ends at the final line index, which Take
                        // leaves out, or one past it when that line is not blank.
                        if (pp.start_position > -1)
                        {
                            pp.end_position = line_index + (line.Trim().Length > 0 ? 1 : 0);
                            File_Positions.Add(pp);
                            pp = new frmMarcEditorController.Page_Positions(-1, -1);
                        }
                    }


                    else
                    {
                        MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(source, FileMode.Open, Path.GetFileNameWithoutExtension(source), 0, MemoryMappedFileAccess.ReadWrite);
                        Stream view_stream = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read);
                        StreamReader viewreader = new StreamReader(view_stream, Encoding.GetEncoding(1252));

                        while (viewreader.Peek() > -1)
                        {
                            char_start = GetCharpos(viewreader);
                            line = viewreader.ReadLine();

                            char_end = GetCharpos(viewreader);
                            if (line.Trim().Length == 0 && pp.start_position > -1)
                            {
                                if (record_count % lpages == 0)
                                {
                                    pp.end_position = char_end;
                                    File_Positions.Add(pp);
                                    pp = new frmMarcEditorController.Page_Positions(-1, -1);
                                }
                                else
                                {
                                    if (viewreader.Peek() == -1 && pp.start_position > -1)
                                    {
                                        pp.end_position = char_end;
                                        File_Positions.Add(pp);
                                        pp = new frmMarcEditorController.Page_Positions(-1, -1);
                                    }
                                }
                            }
                            else
                            {
                                if (line.Trim().Length > 0 && viewreader.Peek() == -1 && pp.start_position > -1)
                                {
                                    //End of the file with a value.
                                    pp.end_position = char_end;
                                    File_Positions.Add(pp);
                                    pp = new frmMarcEditorController.Page_Positions(-1, -1);
                                }
                                else
                                {
                                    if (!(line.Trim().Length == 0 && pp.start_position == -1))
                                    {
                                        if (line.Length >= 4)
                                        {
                                            if (line.Substring(0, 4) == "=LDR" || line.Substring(0, 4) == "=000")
                                            {
                                                if (s_prev.Trim().Length == 0)
                                                {
                                                    last_count = last_count + 1;
                                                    if (pp.start_position == -1)
                                                    {
                                                        pp.start_position = char_start;
                                                    }
                                                    record_count = record_count + 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            s_prev = line;
                        }

                        viewreader.Close();
                        view_stream.Close();
                        mmf.Dispose();
                    }
                    // The returned total includes the records on the last, partial page.
                    return record_count;
                }
                else
                {
                    // For plain text, the count is the number of "\n" characters plus one. So
                    // "a\nb" gives 2, and an empty string gives 1.
                    return new System.Text.RegularExpressions.Regex("\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Matches(line).Count + 1;
                }
            }

            return 0;
        }
        /// <summary>
        /// Reads the StreamReader's private charPos and charLen fields by reflection and subtracts
        /// the buffered but unread characters from the base stream position. With Position 1024,
        /// charLen 1024 and charPos 30, the result is 30. This equals a byte offset only for a
        /// single-byte encoding such as 1252, and it depends on those field names existing in the
        /// runtime's StreamReader.
        /// </summary>
        private long GetCharpos(StreamReader s)
        {
            int charPos = (int)s.GetType().InvokeMember("charPos", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, s, null);
            int charLen = (int)s.GetType().InvokeMember("charLen", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, s, null);
            return s.BaseStream.Position - charLen + charPos;
        }
        /// <summary>
        /// Looks at the first 8192 bytes of the file. A CRLF pair returns 2 with "\r\n", a lone LF
        /// or a lone CR returns 1, and none of these returns 0 with an empty string. CRLF is tested
        /// first because a CRLF file also contains LF bytes. For a file shorter than 8192 bytes,
        /// the rest of the array stays zero and matches none of the patterns.
        /// </summary>
        private int DetermineNewLine(string source, out string newline)
        {
            Stream reader = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);

            Byte[] read = new Byte[8192];
            reader.Read(read, 0, read.Length);
            reader.Close();
            if(IndexOf(read, new Byte[]{0x0d, 0x0a}) > -1)
            {
                newline = '\r'.ToString() + '\n'.ToString();
                return 2;
            }
            else
            {   
                if(IndexOf(read, new Byte[]{0x0a}) > -1)
                {
                newline = '\n'.ToString();
                return 1;
                    }
                else
                {
                    if(IndexOf(read, new Byte[]{0x0d}) > -1)
                    {
                        newline = '\r'.ToString();
                        return 1;
                    }
                    else
                    {
                        newline = "";
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// Compares the pattern at each start position and returns the first position where every
        /// byte matches. It returns -1 when nothing matches or when the pattern is longer than the
        /// array. For example, searching for {0x0D, 0x0A} in {0x41, 0x0D, 0x0A, 0x42} returns 1.
        /// </summary>
        public static int IndexOf(byte[] arrayToSearchThrough, byte[] patternToFind)
        {   
            if (patternToFind.Length > arrayToSearchThrough.Length)
                return -1;
            for (int i = 0; i < arrayToSearchThrough.Length - patternToFind.Length; i++)
            {   
                bool found = true;
                for (int j = 0; j < patternToFind.Length; j++)
                {   
                    if (arrayToSearchThrough[i + j] != patternToFind[j])
                    {   
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Reads up to 2048 characters as code page 1252 and looks for namespace URIs without
        /// regard to case, testing MODS, then MARCXML, then Dublin Core. A file that holds both the
        /// MODS and MARC namespaces is reported as mods3. A namespace declared after the first 2048
        /// characters is not seen, and the result is none. In a shorter file, the unused buffer
        /// characters stay '\0'; they end up in head but match nothing.
        /// </summary>
        private helpers.XMLTYPES GetXMLTypes(string sfilename)
        {
            string head = "";
            StringBuilder sb = new StringBuilder();
            char[] buffer = new char[2048];
            FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs,  System.Text.Encoding.GetEncoding(1252));
            sr.ReadBlock(buffer, 0, buffer.Length);
            head = sb.Append(buffer).ToString();
            sr.Close();
            fs.Close();

            if (head.ToLower().IndexOf("http://www.loc.gov/mods/v3") > -1)
                return helpers.XMLTYPES.mods3;
            else if (head.ToLower().IndexOf("http://www.loc.gov/marc21/slim") > -1)
                return helpers.XMLTYPES.marc21xml;
            else if (head.ToLower().IndexOf("http://purl.org/dc") > -1)
                return helpers.XMLTYPES.dc;
            else
                return helpers.XMLTYPES.none;
        }
        /// <summary>
        /// Starts MyTimer if it is set. If Start throws, the timer is disposed and the exception is
        /// swallowed, so callers never see a failure. MyTimer itself is not set to null.
        /// </summary>
        internal void StartTimer()
        {
            try
            {
                if (MyTimer != null)
                    MyTimer.Start();
            }
            catch
            {
                try
                {
                    if (MyTimer != null)
                        MyTimer.Dispose();
                }
                catch { }
            }
        }
        /// <summary>
        /// Stops MyTimer if it is set, and disposes it if Stop throws, swallowing any exception.
        /// MyTimer is not set to null.
        /// </summary>
        internal void StopTimer()
        {
            try
            {
                if (MyTimer != null)
                    MyTimer.Stop();
            }
            catch
            {
                try
                {
                    if (MyTimer != null)
                        MyTimer.Dispose();

                }
                catch { }
            }
        }
        private string Right2Left(string toLoad)
        {
            return toLoad;
        }
        #endregion
        #region Delegate MenuItems

        /// <summary>
        /// Saves the editor content. One case covers content with no mnemonic file of its own,
        /// which is compiled to the previewed MARC file. Another covers paged editing, where the
        /// page temp files are combined into Loaded_File. A third covers unpaged editing, which is
        /// saved directly. Extraction sessions additionally save back to array_DestFile and close
        /// the window.
        /// </summary>
        public void MnuFileSave_Activated(object sender, System.EventArgs e)
        {
            helpers oHelper = new helpers();

            // The timer is stopped for the whole save and restarted at the end. The early returns
            // below skip that restart.
            StopTimer();
            // An empty Loaded_File, or a name ending in "tmp" while no extraction is running,
            // means the content has no mnemonic file of its own. In that case it is compiled to
            // previewed_mrc_file_name after the user confirms, or it is handed to SaveAsLogic.
            if (Loaded_File.Length == 0 || (Loaded_File.ToLower().EndsWith("tmp") && array_Extract == null))
            {
                if (!String.IsNullOrEmpty(this.previewed_mrc_file_name) && File.Exists(this.previewed_mrc_file_name))
                {
                    if (oHelper.MessageBox(this, "Are you sure you want to overwrite " + Path.GetFileName(previewed_mrc_file_name), "Save MARC File", true, true))
                    {
                        string temp_file = oHelper.GenerateTempFile();
                        // The editor content is first written to a temp mnemonic file, which the
                        // MARC engine then compiles.
                        SaveFile(temp_file, false, false);

                        Int32 encValue = 0;
                        string code = "";
                        // The UTF-8 setting is checked first, so it wins when both settings are
                        // "1". encValue 3 calls ReadMnemonic with 2, encValue 2 calls it with 3,
                        // and 0 uses the overload without a fourth argument.
                        cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref code);

                        if (code == "1")
                        {
                            encValue = 3;
                        }
                        else
                        {
                            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref code);
                            if (code == "1")
                                encValue = 2;
                        }

                        mengine60.mengine60 engine = oHelper.CreateMARCEngine();
                        Int32 recordCount = 0;
                        Int32 error_count = 0;
                        DateTime datetime1, datetime2;
                        TimeSpan ts;

                        datetime1 = DateTime.Now;

                        switch (encValue)
                        {
                            case 0:
                            case 1:
                                recordCount = engine.ReadMnemonic(ref temp_file, ref previewed_mrc_file_name, out error_count);
                                break;
                            case 2:
                                recordCount = engine.ReadMnemonic(ref temp_file, ref previewed_mrc_file_name, out error_count, 3);
                                break;
                            case 3:
                                recordCount = engine.ReadMnemonic(ref temp_file, ref previewed_mrc_file_name, out error_count, 2);
                                break;
                            default:
                                recordCount = engine.ReadMnemonic(ref temp_file, ref previewed_mrc_file_name, out error_count);
                                break;
                        }
                        // A non-zero error count ends the save with a message. The temp file and
                        // the stopped timer are left as they are.
                        if (error_count != 0)
                        {
                            oHelper.MessageBox(this, "Error Number: " + error_count, "", false, false);
                            return;
                        }
                        try
                        {
                            if (File.Exists(temp_file) == true)
                                File.Delete(temp_file);
                        }
                        catch { }
                        datetime2 = DateTime.Now;
                        ts = datetime2.Subtract(datetime1);
                        // Reports the record count and the elapsed time with six decimal places,
                        // measured from before compilation to after the temp file is deleted.
                        lbStatus.StringValue = recordCount.ToString() + " records processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.";
                        // The saved file is read back, so paging shows the records as saved.
                        LoadFile(previewed_mrc_file_name, false, true, false);
                    }
                    else
                    {
                        SaveAsLogic(null);
                    }
                }
                else
                {
                    SaveAsLogic(null);
                }
            }
            else
            {
                // A change means any of txt_change, manual_change, a pending gTempSpecial, or page
                // temp files listed in Page_Table.
                if (txt_change == true || manual_change == true || gTempSpecial != "" || Page_Table.Count > 0)
                {
                    if (Loaded_File.Length == 0)
                    {
                        SaveAsLogic(null);
                    }
                    else
                    {
                        // In paged editing, the current page's edits are stored first, so
                        // Consolidate_TempFiles sees every edited page.
                        if (File_Positions.Count > 0)
                        {
                            if (txt_change == true || manual_change == true)
                            {
                                CheckChanges();
                            }

                            string records = clsGlobal.RECORDS_PER_PAGE;
                            string source = this.Loaded_File;
                            // Unsaved whole-file changes in gModFile take precedence over
                            // Loaded_File as the base for combining.
                            if (gModFile != "" && File.Exists(gModFile) == true)
                            {
                                source = gModFile;
                            }
                            Consolidate_TempFiles(source, this.Loaded_File, Convert.ToInt32(records), false);

                            //Clean up..
                            if (gModFile != "" && File.Exists(gModFile) == true)
                            {
                                File.Delete(gModFile);
                                gModFile = "";
                            }

                            // The paging counters and their pback_ copies are reset to zero, so
                            // the next load computes the page table again.
                            Page_Table.Clear();
                            this.gTempSpecial = "";

                            this.MaxPage = 0;
                            this.TotalRecords = 0;
                            this.CurrentPage = 0;

                            this.pback_totalrecords = 0;
                            this.pback_maxpage = 0;
                            this.pback_currentpage = 0;
                            this.txt_change = false;
                            this.manual_change = false;
                            // In an extraction session, the combined file is saved back to
                            // array_DestFile and compiled to previewed_mrc_file_name when one is
                            // set, and then the window closes. Returning here skips the flag
                            // reset, the backup deletion and the timer restart at the end.
                            if (this.array_Extract != null)
                            {
                                SaveExtracted(this.Loaded_File, array_DestFile);
                                this.txt_change = false;
                                this.manual_change = false;
                                this.gTempSpecial = "";
                                Page_Table.Clear();

                                if (!String.IsNullOrEmpty(this.previewed_mrc_file_name))
                                {
                                    Int32 encValue = 0;
                                    string code = "";
                                    cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref code);

                                    if (code == "1")
                                    {
                                        encValue = 3;
                                    }
                                    else
                                    {
                                        cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref code);
                                        if (code == "1")
                                            encValue = 2;
                                    }

                                    mengine60.mengine60 engine = oHelper.CreateMARCEngine();
                                    Int32 error_count = 0;

                                    switch (encValue)
                                    {
                                        case 0:
                                        case 1:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count);
                                            break;
                                        case 2:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count, 3);
                                            break;
                                        case 3:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count, 2);
                                            break;
                                        default:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count);
                                            break;
                                    }

                                    if (error_count != 0)
                                        oHelper.MessageBox(this, "Error Number: " + error_count, "", false, false);
                                    else
                                        oHelper.MessageBox(this, "Extracted data saved back to: " + previewed_mrc_file_name, "File Saved", false, false);
                                }
                                else
                                {
                                    oHelper.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
                                }
                                Close();
                                return;
                            }
                            else
                            {
                                // Otherwise the combined file is reloaded, so the view and the
                                // page table match the saved file.
                                LoadFile(Loaded_File, true, true, false);
                                this.txt_change = false;
                            }
                        }
                        else
                        {
                            // An unpaged extraction session saves the whole text, writes it back
                            // to array_DestFile, clears the modification file and the paging
                            // state, and then closes the window the same way as the paged case.
                            if (this.array_Extract != null)
                            {
                                SaveFile(Loaded_File);
                                SaveExtracted(Loaded_File, array_DestFile);
                                this.txt_change = false;
                                this.manual_change = false;
                                this.gTempSpecial = "";


                                if (gModFile != "" && File.Exists(gModFile) == true)
                                {
                                    File.Delete(gModFile);
                                    gModFile = "";
                                }

                                gModFile = "";
                                Page_Table.Clear();
                                MaxPage = 0;
                                TotalRecords = 0;
                                CurrentPage = 0;
                                pback_totalrecords = 0;
                                pback_maxpage = 0;
                                pback_currentpage = 0;
                                if (!String.IsNullOrEmpty(this.previewed_mrc_file_name))
                                {
                                    Int32 encValue = 0;
                                    string code = "";
                                    cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref code);

                                    if (code == "1")
                                    {
                                        encValue = 3;
                                    }
                                    else
                                    {
                                        cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref code);
                                        if (code == "1")
                                            encValue = 2;
                                    }

                                    mengine60.mengine60 engine = oHelper.CreateMARCEngine();
                                    Int32 error_count = 0;

                                    switch (encValue)
                                    {
                                        case 0:
                                        case 1:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count);
                                            break;
                                        case 2:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count, 3);
                                            break;
                                        case 3:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count, 2);
                                            break;
                                        default:
                                            engine.ReadMnemonic(ref array_DestFile, ref previewed_mrc_file_name, out error_count);
                                            break;
                                    }
                                    if (error_count != 0)
                                        oHelper.MessageBox(this, "Error Number: " + error_count, "", false, false);
                                    else
                                        oHelper.MessageBox(this, "Extracted data saved back to: " + previewed_mrc_file_name, "File Saved", false, false);
                                }
                                else
                                {
                                    oHelper.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
                                }
                                this.txt_change = false;
                                this.bool_manual_edit = false;
                                Close();
                                return;
                            }
                            else
                            {
                                // An unpaged normal save writes the whole editor through SaveFile,
                                // resets the paging counters, and deletes the modification file.
                                SaveFile(Loaded_File);
                                this.gTempSpecial = "";
                                this.txt_change = false;
                                this.bool_manual_edit = false;
                                this.gTempSpecial = "";
                                MaxPage = 0;
                                TotalRecords = 0;
                                CurrentPage = 0;

                                if (Page_Table != null)
                                    Page_Table.Clear();


                                if (gModFile != "" && File.Exists(gModFile) == true)
                                {
                                    File.Delete(gModFile);
                                    gModFile = "";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no recorded change, a non-empty Loaded_File is passed to SaveAsLogic.
                    if (Loaded_File != "")
                        SaveAsLogic(Loaded_File);
                }
            }




            // These flags are cleared on every path that reaches the end, including the
            // SaveAsLogic paths.
            this.txt_change = false;
            this.manual_change = false;


            // The auto backup is removed once the save has finished, and then the timer starts
            // again.
            DeleteAutoBackup();
            StartTimer();
        }
        /// <summary>
        /// Stores the current page's edited text in a temp file listed in Page_Table under the page
        /// number, and reuses the page's existing file when one is listed. When there is no page
        /// table, the whole text is treated as page 0: a (0, -1) position and a "0" key are added
        /// first. In that case only txt_change triggers the save, while the paged case also reacts
        /// to manual_change.
        /// </summary>
        private void CheckChanges()
        {
            helpers oHelper = new helpers();
            // Logs each run under the code -99.
            oHelper.LogString(logfilehandler, "-99", "", "", "CheckChanges Run");
            if (File_Positions.Count > 0)
            {
                if (txt_change == true || manual_change == true)
                {
                    // Page keys are CurrentPage.ToString(), so page 3 is stored under "3".
                    if (Page_Table[CurrentPage.ToString()] != null)
                    {
                        SavePageFile((string)Page_Table[CurrentPage.ToString()]);
                    }
                    else
                    {
                        string temp_file = oHelper.GenerateTempFile();
                        SavePageFile(temp_file);
                        Page_Table[CurrentPage.ToString()] = temp_file;
                    }
                }
            }
            else
            {
                // Once this position is added, File_Positions.Count is non-zero, so code that
                // tests it treats the text as paged from then on.
                File_Positions.Add(new Page_Positions(0, -1));
                if (!Page_Table.ContainsKey("0"))
                {
                    // The "0" key is added with no file only if it is missing, so a repeated call
                    // keeps any temp file already recorded for page 0.
                    Page_Table.Add("0", null);
                }

                if (txt_change == true)
                {
                    if (Page_Table[CurrentPage.ToString()] != null)
                    {
                        SavePageFile((string)Page_Table[CurrentPage.ToString()]);
                    }
                    else
                    {
                        string temp_file = oHelper.GenerateTempFile();
                        SavePageFile(temp_file);
                        Page_Table[CurrentPage.ToString()] = temp_file;
                    }
                }
            }
        }
        #endregion


	}
}
