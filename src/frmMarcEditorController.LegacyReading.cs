/*
 * Loads a file into the editor's text view, choosing a code page from the file extension and
 * stripping a leading UTF-8 byte order mark first. A preview setting, the file length and
 * LoadOverride decide between a full load and a partial preview. On a full load, mnemonic files
 * are paged using SetMaxPage and the byte offsets in File_Positions, while other files are decoded
 * in 1 MiB blocks. Any failure during the full load falls back to reading the whole file with
 * pEncoding.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using System.Collections;
using Interfaces;
using System.Net.Http;
using System.Text;
using System.IO.Compression;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
    {
        void ReadRichTextStream_Legacy(NSTextView objRich, string sfilename)
        {
            helpers Helpers = new helpers();
            pbHasRight2Left = false;
            // The lowercased copy is used only for extension checks, so ".MRK" and ".mrk" match
            // alike; sfilename is still used to open the file.
            string filename = sfilename.ToLower();
            objRich.Value = "";

            int CodePage = 1252;
  
            // For example, "Records.MRK" takes pEncoding's code page, or UTF-8 when pEncoding is
            // null, while ".bmrk" and ".txt" files get 1252 and any other extension gets UTF-8.
            if (filename.EndsWith(".mrk") || filename.EndsWith(".mrk8") || filename.EndsWith(".tmp") || filename.EndsWith(".xml") || filename.EndsWith(".mrcx"))
            {
                if (pEncoding == null || pEncoding.CodePage == CP_UTF8)
                {
                    CodePage = CP_UTF8;
                }
                else
                {
                    CodePage = pEncoding.CodePage;
                }
            }
            else if (filename.EndsWith(".bmrk"))
            {
                CodePage = 1252;
            }

            else if (filename.EndsWith(".txt")) CodePage = 1252;
            else
            {
                CodePage = CP_UTF8;
            }

            long lFileLength = 0;
            Stream objRead = new FileStream(sfilename, FileMode.Open,FileAccess.Read);

            objRead.Seek(0, SeekOrigin.Begin);
            byte[] byt = new byte[1];
            objRead.Read(byt, 0, 1);
            objRead.Close();
            // 0xEF is the first byte of the UTF-8 byte order mark, and only that byte is tested
            // before FilterBom is called.
            if (byt[0] == 0xEF)
            {
                Helpers.FilterBom(sfilename);
            }
            // The length is taken after FilterBom runs, so it matches the bytes that will actually
            // be read.
            FileStream objFile = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read);

            lFileLength = objFile.Length;
            objFile.Close();

            string strValue = "";

            cxmlini.GetSettings(Helpers.XMLPath(), "settings", "usePreview", "no", ref strValue);
            strValue = strValue.ToLower();
            // Once a file has been loaded as a preview, the stored setting cannot turn preview off
            // for later loads.
            if (IsPreview) strValue = "yes"; // override
            switch (strValue)
            {
                case "yes":
                    IsPreview = true;
                    break;
                case "no":
                    IsPreview = false;
                    break;
                // Any value other than "no" turns preview on.
                default: // yes
                    IsPreview = true;
                    break;
            }

            string PreviewSize = "";

            cxmlini.GetSettings(Helpers.XMLPath(), "settings", "usePreviewSize", clsGlobal.PREVIEW_BUFFER_SIZE.ToString(), ref PreviewSize);
            string RecordsPerPageStr = clsGlobal.RECORDS_PER_PAGE;
            this.lbTotalPages.StringValue = RecordsPerPageStr;
            if (!Helpers.IsNumeric(PreviewSize, ""))
                PreviewSize = clsGlobal.PREVIEW_BUFFER_SIZE.ToString();

            // A full load happens when preview is off, LoadOverride is set, or the file is no
            // longer than PreviewSize bytes.
            if (!IsPreview || LoadOverride || lFileLength <= Convert.ToInt32(PreviewSize))
            {
                IsPreview = false; // Only set this true if the file was loaded with the preview size setting.
                try
                {
                    // 1048576 is 1024 × 1024, so each read of a non-mnemonic file takes at most 1
                    // MiB.
                    int intBufferSize = 1048576;
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(CodePage);

                    if (Helpers.IsMnemonicFile(sfilename))
                    {
                        // When MaxPage is not above zero, the records are counted here; otherwise
                        // the TotalRecords already held is reused.
                        if (MaxPage <= 0)
                        {
                            TotalRecords = RecordCount_Legacy(sfilename, true, Convert.ToInt32(RecordsPerPageStr), enc);
                            this.SetMaxPage(Convert.ToInt32(RecordsPerPageStr), TotalRecords);
                        }
                        else
                            this.SetMaxPage(Convert.ToInt32(RecordsPerPageStr), TotalRecords);

                        var file = new StreamReader(sfilename, enc);

                        // With at most one page, the whole file is shown and File_Positions is
                        // replaced with an empty list.
                        if (MaxPage <= 1)
                        {
                            if (file.CurrentEncoding == Encoding.UTF8)
                                objRich.Value = this.Right2Left(file.ReadToEnd());
                            else
                                objRich.Value = file.ReadToEnd();

                            File_Positions = new System.Collections.ArrayList();                            
                        }
                        else
                        {
                            old_start_position = file.BaseStream.Position;

                            Page_Positions P = new Page_Positions();
                            // CurrentPage indexes File_Positions directly, and the entry gives the
                            // byte range of that page.
                            P = (Page_Positions)File_Positions[Convert.ToInt32(CurrentPage)];
                            file.BaseStream.Seek(P.start_position, SeekOrigin.Begin);
                            file.BaseStream.Position = P.start_position;

                            // The page size is end minus start; for example, start 2048 and end
                            // 6144 give a 4096-byte buffer.
                            byte[] results = new byte[(P.end_position - P.start_position)];
                            file.BaseStream.Read(results, 0, results.Length);

                            string rslt = file.CurrentEncoding.GetString(results);

                            if (file.CurrentEncoding == Encoding.UTF8){
                                rslt = this.Right2Left(rslt);
                                objRich.Value = rslt;
                            }
                            else
                                objRich.Value = rslt;
                        }
                        file.Close();
                    }
                    else
                    {
                        int rePos = 0;
                        File_Positions = new System.Collections.ArrayList();
                        // The length check above closed objFile, so it is opened again to be read.
                        objFile = new FileStream(sfilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                        Decoder objDecoder = System.Text.Encoding.GetEncoding(CodePage).GetDecoder();
                        // The loop runs until the stream position reaches the file length, and
                        // each decoded block is appended to the view.
                        while (objFile.Position != objFile.Length)
                        {
                            byte[] byteBuf = new byte[intBufferSize];
                            string temp = "";
                            int intRead = objFile.Read(byteBuf, 0, intBufferSize);
                            if (intRead > 0)
                            {
                                // Only the bytes read are decoded; a character split between two
                                // blocks is kept by the decoder for the next one.
                                char[] charBuf = new char[objDecoder.GetCharCount(byteBuf, 0, intRead)];
                                temp = new string(charBuf, 0, objDecoder.GetChars(byteBuf, 0, intRead, charBuf, 0));
                                objRich.Value += temp;
                                if (rePos >= 4) { rePos = 0; } else { rePos = rePos + 1; };
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // This fallback ignores paging and preview and reads the entire file with
                    // pEncoding.
                    StreamReader objRead2 = new StreamReader(sfilename, pEncoding);
                    objRich.Value = objRead2.ReadToEnd();
                    objRead2.Close();
                };
                try
                {
                    // objFile may have been reopened in the non-mnemonic branch; it is closed
                    // again here, and closing a stream that is already closed has no effect.
                    objFile.Close();
                }
                catch { };
            }
            else
            {
                // Clearing the stored page offsets keeps earlier paging data from being applied to
                // the partial text.
                if(File_Positions.Count > 0)
                    File_Positions.Clear();
                //Part loading will be handled by  streamreaders...
                var str = new System.Text.StringBuilder();
                char[] buf = new char[Convert.ToInt32(PreviewSize)];
                StreamReader objRead2 = new StreamReader(sfilename, pEncoding);
                // ReadBlock asks for one character fewer than the buffer holds; with a PreviewSize
                // of 1000, up to 999 characters are read, and intChars limits the append to what
                // was actually read.
                int intChars = objRead2.ReadBlock(buf, 0, buf.Length - 1);
                objRich.Value = str.Append(buf, 0, intChars).ToString();
                // Marking the load as a preview lets the override that follows the settings read
                // keep preview on for the next call.
                IsPreview = true;
                objRead2.Close();
                try
                {
                    objFile.Close();
                }
                catch { };
            }
        }
    }
}
