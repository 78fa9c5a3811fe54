/*
 * Menu handlers of the MARC editor window that send the editor's records to an integrated library
 * system, search that system, edit 006/008 fixed fields, run cleanup tools, mark records and close
 * the document. Most handlers first save the editor text to a temporary mnemonic file with
 * SaveFile. They then pass that file to an engine object (mengine60, meedit60 or one of the
 * Bib_Actions classes) and either register the result with SetSpecialUndo or report a count. The
 * ILS handlers branch on the ils_name setting from the integration config, so one menu item
 * follows different paths for the local, alma and koha flavors. Fixed-field editing uses
 * GetTextFromEditor to pull the caret line and the nearest leader line above it out of the text
 * view, and closing resets the shared paging state before starting a fresh log through
 * CreateNewLogSession.
 */
using AppKit;
using Foundation;

using System;
using System.Drawing;

using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Collections.Generic;
using Interfaces;


using CoreGraphics;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, IHost
    {

        /// <summary>
        /// Sends every record in the editor to the configured ILS. The flavor is lowercased before
        /// each comparison, so "Koha" and "koha" both match; a flavor other than local, alma or
        /// koha matches no case in the switch below and nothing is sent.
        /// </summary>
        void MnuILSUpdate_Activated(object sender, EventArgs e)
        {
            string sets = "";
            string ils_flavor = "";
            helpers oHelper = new helpers();

            // An unset ils_name comes back as the empty default, which matches none of the
            // flavors.
            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                "ils_name", "", ref ils_flavor);

            // Only the koha flavor asks for a match field up front, and only while
            // ils_control_field is still empty; once a value is saved, later runs skip the prompt.
            if (ils_flavor.ToLower() == "koha")
            {

                cxmlini.GetSettings(oHelper.XMLPath(), "settings",
                            "ils_control_field", "", ref sets);

                if (string.IsNullOrEmpty(sets))
                {

                    // A true answer stores the 999/d default in the else branch; a false answer
                    // asks for a custom tag$subfield pair instead.
                    if (oHelper.MessageBox(this, "Default Koha bibliographic control number field/subfield set to 999$d.  Do you want to use the default settings?",
                        "MarcEdit ILS Integration", true, true) == false)
                    {

                        sets = oHelper.InputBox(Window, "MarcEdit ILS Integration: Control Field/Subfield",
                                                "Enter the control field/subfield combination.", "");
                        // An empty or cancelled entry stops the whole upload before anything is
                        // saved or sent.
                        if (string.IsNullOrEmpty(sets))
                        {
                            oHelper.MessageBox(this, "Control field data must be defined.  Exiting...", "MarcEdit ILS Integration", false, false);
                            return;
                        }

                        string field = "", sub = "";
                        // Splits on '$': "952$p" gives field "952" and subfield "p", while "001"
                        // gives field "001" and an empty subfield; anything after a second '$' is
                        // ignored.
                        string[] split = sets.Split("$".ToCharArray());

                        field = split[0];

                        if (split.Length > 1)
                        {
                            sub = split[1];
                        }

                        // Tag and subfield are stored under two separate keys, which are the keys
                        // read back just below.
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field", field);
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field_subfield", sub);
                    }
                    else
                    {

                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field", "999");
                        cxmlini.SaveSettings(oHelper.XMLPath(), "settings", "ils_control_field_subfield", "d");
                    }
                }
            }


            string field_data = "";
            string field_subfield = "";


            // These are read for every flavor after any koha prompt has saved them, but the local
            // and alma branches overwrite both values, so only koha uses the stored pair.
            cxmlini.GetSettings(oHelper.XMLPath(), "settings", "ils_control_field",
                                "", ref field_data);
            cxmlini.GetSettings(oHelper.XMLPath(), "settings",
                                "ils_control_field_subfield", "", ref field_subfield);


            switch (ils_flavor.ToLower())
            {
                case "local":
                    {

                        // Local the ILS is just a server-based file that is being loaded and then
                        // data update done... otherwise, this is the same as the separate process.

                        lbStatus.StringValue = "Pepping for upload...";
                        oHelper.DoEvents();

                        // The local flavor always matches on 901$a, whatever the stored settings
                        // say.
                        field_data = "901";
                        field_subfield = "a";

                        local_api.Bib_Actions bibActions = new local_api.Bib_Actions();

                        // The editor content is written to a temp mnemonic file and read back line
                        // by line with the editor's pEncoding.
                        string sFilename = oHelper.GenerateTempFile();
                        //Save the file to disk
                        SaveFile(sFilename, false, false);

                        //Open that file using read mnemonic
                        StreamReader sr = new StreamReader(sFilename, pEncoding, false);
                        string sLine = "", sRecord = "", sUpdateValue = "";

                        int iRecordCounter = 0;
                        // In the mnemonic file records are separated by blank lines. A record is
                        // sent when a blank line after it, or the end of the file (null), is read.
                        while (sLine != null)
                        {
                            sLine = sr.ReadLine();

                            if (sLine == null || sLine.Trim().Length == 0)
                            {
                                //This is the end of a record

                                if (sRecord.Trim().Length > 0)
                                {
                                    //Update the record
                                    string sHostname = "";
                                    // The hostname is read from the integration config again for
                                    // each record before UpdateRecord is called.
                                    cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                                "ils_hostname", "", ref sHostname);
                                    bibActions.Database_Host = sHostname;

                                    // sRecord holds every line of the record except its 901 line,
                                    // whose value goes separately as sUpdateValue. Both are reset
                                    // afterwards, so a record with no 901 line is sent with an
                                    // empty value.
                                    bibActions.UpdateRecord(sRecord, sUpdateValue);
                                    iRecordCounter++;
                                    lbStatus.StringValue = "Updating record #: " + iRecordCounter;
                                    oHelper.DoEvents();

                                    //Reset
                                    sRecord = "";
                                    sUpdateValue = "";

                                }

                                continue;

                            }

                            // Takes the text after the first '$' and drops the one-character
                            // subfield code, so "=901  \\$a12345" yields "12345"; only the first
                            // subfield of the line is used.
                            if (sLine.StartsWith("=" + field_data))
                            {
                                sUpdateValue = sLine.Split("$".ToCharArray())[1].Substring(1);
                            }
                            else
                            {
                                sRecord = sRecord + sLine + "\n";
                            }
                        }

                        sr.Close();
                        // The reader is closed first so the temp file can be deleted; a failed
                        // delete is ignored.
                        try
                        {
                            File.Delete(sFilename);
                        }
                        catch (Exception)
                        { }

                        oHelper.MessageBox(this, "Records have been updated.", "", false, false);

                    }
                    break;

                case "alma":
                    {

                        // The alma flavor matches existing records on the 001 control field, with
                        // no subfield.
                        field_data = "001";
                        field_subfield = "";
                        string sResponses = "";

                        string sFilename = oHelper.GenerateTempFile();
                        SaveFile(sFilename, false, false);

                        string sFileMARC = oHelper.GenerateTempFile();


                        mengine60.mengine60 mAPI = oHelper.CreateMARCEngine();

                        int error = 0;

                        // ReadMnemonic turns the mnemonic temp file into binary MARC in sFileMARC
                        // and returns the record count. Zero records or a nonzero error stops the
                        // run after both temp files are removed.
                        long lCnt = mAPI.ReadMnemonic(ref sFilename, ref sFileMARC, out error);
                        if (lCnt <= 0 || error != 0)
                        {
                            oHelper.MessageBox(this, "While processing this data to MARCXML, some of the data reported as invalid.  Validate these records and try again.",
                                    "", false, false);

                            // Clean up the file
                            try
                            {
                                if (File.Exists(sFilename))
                                    File.Delete(sFilename);
                                if (File.Exists(sFileMARC))
                                    File.Delete(sFileMARC);

                            }
                            catch (Exception)
                            { }
                            return;
                        }

                        string sUsername = "";
                        string sPassword = "";
                        string sHostname = "";
                        string allow_ssl = "-1";

                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_hostname", "", ref sHostname);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_username", "", ref sUsername);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_password", "", ref sPassword);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_ignore_ssl", "-1", ref allow_ssl);

                        bool override_correct = false;

                        // The stored password is decrypted here before it is used for
                        // authorization.
                        sPassword = oHelper.Decrypt(sPassword, "ENCRYPTION_KEY_PLACEHOLDER");



                        alma_api.Bib_Actions bibAction = new alma_api.Bib_Actions();
                        bibAction.Host = sHostname;

                        // ils_ignore_ssl defaults to "-1"; only the exact string "1" turns
                        // certificate errors off, and any other value leaves them on.
                        if (allow_ssl == "1")
                        {
                            bibAction.Ignore_SSL_Errors = true;
                        }
                        else
                        {
                            bibAction.Ignore_SSL_Errors = false;
                        }


                        // Authorization must succeed before any record is sent; on failure the
                        // status label is cleared and the run ends.
                        if (!bibAction.Authorize(bibAction.Host, sPassword))
                        {
                            oHelper.MessageBox(this, "Unable to authorize via provided username/password info.\n" +
                                "Error Message: " + bibAction.Error_Message, "", false, false);

                            lbStatus.StringValue = "";
                            return;
                        }

                        // These two temp files are reused for every record: sFile holds one binary
                        // record and sTempMARCXMLRecord holds its MARCXML conversion.
                        string sTempMARCXMLRecord = oHelper.GenerateTempFile();
                        string sFile = oHelper.GenerateTempFile();

                        System.IO.Stream stream = new FileStream(sFileMARC, FileMode.Open, FileAccess.Read);
                        StreamReader sr;

                        // The binary file is read and each record is written back through the same
                        // single-byte code page 1252, so character positions line up with byte
                        // positions when records are cut out.
                        sr = new StreamReader(stream, Encoding.GetEncoding(1252));
                        StringBuilder sBuilder = new StringBuilder(3500);

                        char[] cBuffer = new char[CHUNK_SIZE];
                        string sRecord = "";
                        // The counter starts at 1 so the status shows a 1-based record number. The
                        // final total is iRecordCount - 1, and it includes records whose
                        // conversion failed.
                        int iRecordCount = 1;
                        int iLength = 0;
                        int iMARCPosition = 0;

                        // A separate status window reports progress for the alma run and is closed
                        // after the loop.
                        frmStatusController frmStatus = new frmStatusController();
                        frmStatus.Window.Center();
                        frmStatus.ShowWindow(this);
                        frmStatus.SetStatus("Starting data processing");
                        oHelper.DoEvents();

                        string sNewValue = "";
                        string foundID = "";
                        // Records are split on the MARC record terminator 0x1D. Each chunk of
                        // CHUNK_SIZE chars is appended to sBuilder, and every complete record is
                        // cut from the front, while a partial record waits for the next chunk. For
                        // "AAA\x1dBB" the record is "AAA\x1d" (4 chars), Remove(0, 4) leaves "BB",
                        // and IndexOf returns -1 until more text is read.
                        while (sr.Peek() > -1)
                        {
                            iLength = sr.Read(cBuffer, 0, CHUNK_SIZE);
                            sBuilder.Append(cBuffer, 0, iLength);
                            iMARCPosition = sBuilder.ToString().IndexOf('\x1d');

                            while (iMARCPosition > -1)
                            {
                                // The slice keeps its terminator. Swapping each two-char CRLF for
                                // two spaces keeps the length at iMARCPosition + 1, which the
                                // Remove below relies on to drop exactly this record.
                                sRecord = sBuilder.ToString().Substring(0, iMARCPosition + 1);

                                sRecord = sRecord.Replace("\r\n", "  ");
                                sRecord = sRecord.TrimEnd('\0', ' ', '\r', '\n');
                                // The file is overwritten for each record, so ReadMARCXML only
                                // ever sees the current record.
                                StreamWriter sw = new StreamWriter(sFile, false, Encoding.GetEncoding(1252));
                                sw.Write(sRecord);
                                sw.Close();

                                frmStatus.SetStatus("Processing Record #: " + iRecordCount);
                                oHelper.DoEvents();

                                // Converts the single record to MARCXML; when error is nonzero the
                                // record is skipped without a message and the loop moves on.
                                mAPI.ReadMARCXML(ref sFile, ref sTempMARCXMLRecord, true, out error);

                                if (error == 0)
                                {
                                    StreamReader tr = new StreamReader(sTempMARCXMLRecord, Encoding.UTF8, false);
                                    sNewValue = tr.ReadToEnd();
                                    tr.Close();

                                    // If the record contains a ALMA_BIB_NUMBER, we're handling an Add Holdings operation.
                                    if (sNewValue.IndexOf("ALMA_BIB_NUMBER") == -1)
                                    {

                                        // Looks up an existing record by its 001 value. A blank id
                                        // means no match, so the record is created; otherwise the
                                        // found record is updated with override_correct false.
                                        // Failures show a message and the loop continues, while
                                        // each success appends the ILS response text to
                                        // sResponses.
                                        foundID = bibAction.GetRecordId(sNewValue, field_data, field_subfield);

                                        if (foundID.Trim() == "")
                                        {
                                            if (bibAction.CreateRecord(sNewValue) == false)
                                            {

                                                oHelper.MessageBox(this, "Failed Upload: \n" + bibAction.Error_Message, "", false, false);

                                            }
                                            else
                                            {
                                                sResponses = sResponses + bibAction.Alma_Response +
                                                "\n";
                                            }

                                        }
                                        else
                                        {
                                            if (bibAction.UpdateRecord(sNewValue, foundID, override_correct) == false)
                                            {
                                                oHelper.MessageBox(this, "False: \n" + bibAction.Error_Message, "", false, false);
                                            }
                                            else
                                            {
                                                sResponses = sResponses + bibAction.Alma_Response +
                                                                                    "\n";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //We're adding a new holding record
                                        if (bibAction.UpdateHoldingsRecord(sNewValue) == false)
                                        {
                                            // A failed holdings update ends the whole run at once,
                                            // unlike a failed create or update, which only shows a
                                            // message.
                                            oHelper.MessageBox(this, "False: \n" + bibAction.Error_Message, "", false, false);
                                            return;
                                        }
                                        else
                                        {
                                            sResponses = sResponses + bibAction.Alma_Response +
                                                                                "\n";
                                        }
                                    }
                                }

                                sBuilder.Remove(0, sRecord.Length);
                                // Checks whether another complete record is already in the buffer
                                // before the next chunk is read.
                                iMARCPosition = sBuilder.ToString().IndexOf('\x1d');
                                iRecordCount++;
                            }
                        }

                        // Any text after the last terminator never forms a record and is dropped.
                        // The reader and stream are closed before the temp files are deleted.
                        sr.Close();
                        stream.Close();
                        frmStatus.Close();
                        oHelper.DeleteFile(sFile, true);
                        oHelper.DeleteFile(sFileMARC, true);
                        oHelper.DeleteFile(sFilename, true);
                        oHelper.DeleteFile(sTempMARCXMLRecord, true);

                        // Subtracts 1 because the counter began at 1 and was incremented after the
                        // last record.
                        oHelper.MessageBox(this, "Records Processed: " + (iRecordCount - 1), "", false, false);

                        try
                        {
                            // All collected responses go to the clipboard as one newline-separated
                            // block; a clipboard failure is ignored.
                            oHelper.SetClipboardText(sResponses);
                        }
                        catch (Exception)
                        {

                        }


                    }
                    break;
                case "koha":
                    {

                        /** The idea here is to send off the data to the MarcEngine, receive back the record, 
						    and then create the record within Koha.  Ultimately, it uses 2 datafiles, which isn't
						    necessarily nice, since you could just create the fields type and load the data directly 
						    into the database.
						*/

                        string tmpFile = oHelper.GenerateTempFile();
                        SaveFile(tmpFile, false, false);

                        string sFileMARC = oHelper.GenerateTempFile();


                        mengine60.mengine60 mAPI = oHelper.CreateMARCEngine();

                        int error = 0;

                        // Same conversion step and failure cleanup as the alma branch, but each
                        // temp file is deleted in its own try.
                        long lCnt = mAPI.ReadMnemonic(ref tmpFile, ref sFileMARC, out error);

                        if (lCnt <= 0 || error != 0)
                        {
                            oHelper.MessageBox(this, "An error occurred while preprocessing this data to MARCXML.  Validate these records and try again.",
                                                "File Processing Error", false, false);
                            //Clean up the files

                            try
                            {
                                if (File.Exists(tmpFile))
                                {
                                    File.Delete(tmpFile);
                                }
                            }
                            catch (Exception)
                            { }

                            try
                            {
                                if (File.Exists(sFileMARC))
                                {
                                    File.Delete(sFileMARC);
                                }
                            }
                            catch (Exception)
                            { }
                            return;
                        }


                        string sUsername = "";
                        string sPassword = "";
                        string sHostname = "";
                        string allow_ssl = "-1";

                        //Get UserName settings
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_hostname", "", ref sHostname);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_username", "", ref sUsername);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_password", "", ref sPassword);
                        cxmlini.GetSettings(oHelper.IntegrationConfigPath(),
                            "integrations", "ils_ignore_ssl", "-1", ref allow_ssl);

                        // The stored password is decrypted before authorization, as in the alma
                        // branch.
                        sPassword = oHelper.Decrypt(sPassword, "ENCRYPTION_KEY_PLACEHOLDER");

                        

                        // The answer is passed as the override flag to every UpdateRecord call
                        // below; true lets item data already present in a record be updated.
                        Boolean bOverride = false;

                        //Need to prompt whether to override existing data...
                        bOverride = oHelper.MessageBox(this, "Should any item data be updated if present within the records?",
                            "MarcEdit ILS Integration: Update Items?", true, true);


                        koha_api.Bib_Actions bibActions = new koha_api.Bib_Actions();

                        bibActions.Host = sHostname;
                        // Only the exact string "1" turns certificate errors off, matching the
                        // alma branch.
                        if (allow_ssl == "1")
                        {
                            bibActions.Ignore_SSL_Errors = true;
                        }
                        else
                        {
                            bibActions.Ignore_SSL_Errors = false;
                        }


                        //First test the username and password authentication set
                        if (bibActions.Authorize(sUsername, sPassword) == false)
                        {
                            oHelper.MessageBox(this, "Unable to authorize the username/password pair.\n" +
                                "Error Message: " + bibActions.Error_Message, "MarcEdit ILS Integration Error",
                                false, false);

                            // The run ends here when authorization fails, after the converted MARC
                            // file has been written but before any record is sent.
                            return;
                        }




                        string sFile = oHelper.GenerateTempFile();
                        string sNewMARCXMLRecord = oHelper.GenerateTempFile();

                        System.IO.Stream stream = new FileStream(sFileMARC, FileMode.Open, FileAccess.Read);
                        StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1252));

                        StringBuilder sBuilder = new StringBuilder(4000);
                        char[] cBuffer = new char[CHUNK_SIZE];
                        string sRecord = "";
                        int iRecordCount = 1;
                        int iLength = 0;
                        int iMARCPosition = 0;

                        lbStatus.StringValue = "Starting data processing";
                        oHelper.DoEvents();

                        // Same chunked split on the 0x1D terminator as the alma branch, but
                        // progress is shown in lbStatus instead of a separate window.
                        while (sr.Peek() > -1)
                        {
                            iLength = sr.Read(cBuffer, 0, CHUNK_SIZE);
                            sBuilder.Append(cBuffer, 0, iLength);
                            iMARCPosition = sBuilder.ToString().IndexOf('\x1d');

                            while (iMARCPosition > -1)
                            {
                                // The CRLF-to-two-spaces swap keeps the slice length unchanged, so
                                // the Remove below drops exactly this record.
                                sRecord = sBuilder.ToString().Substring(0, iMARCPosition + 1);
                                sRecord = sRecord.Replace("\r\n", "  ");
								sRecord = sRecord.TrimEnd('\0', ' ', '\r', ' ', '\n');
								StreamWriter sw = new StreamWriter(sFile, false, Encoding.GetEncoding(1252));
                                sw.Write(sRecord);
                                sw.Close();


                                lbStatus.StringValue = "Processing Record #: " + iRecordCount;
                                oHelper.DoEvents();

                                // Records whose conversion reports an error are skipped, but they
                                // are still counted.
                                mAPI.ReadMARCXML(ref sFile, ref sNewMARCXMLRecord, true, out error);

                                if (error == 0)
                                {
                                    StreamReader tr = new StreamReader(sNewMARCXMLRecord, Encoding.UTF8);
                                    string sFields = tr.ReadToEnd();
                                    tr.Close();

                                    // Need to determine if the record already exists..
                                    // to do this we need to pass the data and field/subfield
                                    string foundID = bibActions.GetRecordId(sFields, field_data, field_subfield);

                                    // A blank id creates a new record; otherwise the found id is
                                    // updated, with bOverride deciding whether item data present
                                    // in the record is updated.
                                    if (foundID.Trim() == "")
                                    {
                                        bibActions.CreateRecord(sFields);
                                    }
                                    else
                                    {
                                        bibActions.UpdateRecord(sFields, foundID, bOverride);
                                    }
                                }

                                sBuilder.Remove(0, sRecord.Length);
                                iMARCPosition = sBuilder.ToString().IndexOf('\x1d');
                                iRecordCount++;
                            }
                        }

                        sr.Close();
                        // Each temp file is removed in its own try so a failed delete does not
                        // prevent the remaining deletions.
                        try
                        {
                            if (File.Exists(tmpFile))
                            {
                                File.Delete(tmpFile);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (File.Exists(sNewMARCXMLRecord))
                            {
                                File.Delete(sNewMARCXMLRecord);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (File.Exists(sFileMARC))
                            {
                                File.Delete(sFileMARC);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (File.Exists(sFile))
                            {
                                File.Delete(sFile);
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // The same 1-based counter adjustment as the alma branch gives the number
                        // of records read.
                        lbStatus.StringValue = "Records Processed: " + (iRecordCount - 1).ToString();
                        oHelper.MessageBox(this, "Records Processed: " + (iRecordCount - 1).ToString(),
                            "MarcEdit ILS Integration: Process Complete", false, false);

                    }
                    break;
            }

        }

        /// <summary>
        /// Opens the search window that matches the configured ILS flavor; any other flavor does
        /// nothing.
        /// </summary>
        void MnuILSSearch_Activated(object sender, EventArgs e)
        {
            helpers oHelper = new helpers();

            string z_id = "";

            string ils_flavor = "";
            cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                "ils_name", "", ref ils_flavor);

            switch (ils_flavor.ToLower())
            {
                case "local":
                    // The generic search window gets no search object, the configured hostname,
                    // the type "local" and this editor as pCaller.
                    frmSearchILSGenericController frmSearchILS = new frmSearchILSGenericController();
                    frmSearchILS.SearchObject = null; 

                    string hostname = "";
                    cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                "ils_hostname", "", ref hostname);
            
                    frmSearchILS.HostName = hostname;
                    frmSearchILS.TypeOfObject = "local";

                    frmSearchILS.pCaller = this;
                    frmSearchILS.Window.Center();
                    frmSearchILS.ShowWindow(this);


                    return;
                case "koha":
                    // ils_z3950_id defaults to "e", which serves as the not-set marker. Any other
                    // value is parsed with Convert.ToInt32 and passed to LoadDefault after the
                    // window is shown.
                    cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                    "ils_z3950_id", "e", ref z_id);

                    if (z_id != "e")
                    {
                        frmZ3950Controller frmZ3950 = new frmZ3950Controller();
                        frmZ3950.isILS = true;
                        frmZ3950.MarcEditor_Window = this;
                        frmZ3950.Window.Center();
                        frmZ3950.ShowWindow(this);

                        frmZ3950.LoadDefault(Convert.ToInt32(z_id));

                        return;
                    }
                    else
                    {
                        oHelper.MessageBox(this, "Koha database not set",
                                            "ILS Integration Error", false, false);
                        return;
                    }
                case "alma":

                    cxmlini.GetSettings(oHelper.IntegrationConfigPath(), "integrations",
                                    "ils_z3950_id", "e", ref z_id);

                    if (z_id != "e")
                    {
                        frmZ3950Controller frmZ3950 = new frmZ3950Controller();
                        // Alma also passes the raw id string as ils_profile and sets IsAlma, on
                        // top of the koha setup.
                        frmZ3950.ils_profile = z_id;
                        frmZ3950.isILS = true;
                        frmZ3950.IsAlma = true;
                        frmZ3950.MarcEditor_Window = this;
                        frmZ3950.Window.Center();
                        frmZ3950.ShowWindow(this);

                        frmZ3950.LoadDefault(Convert.ToInt32(z_id));
                        return;
                    }
                    else
                    {
                        oHelper.MessageBox(this, "Alma database not set",
                                            "ILS Integration Error", false, false);
                        return;
                    }
            }
        }



        /// <summary>
        /// Opens the fixed-field editor, either to insert a new field of a given material type or,
        /// with bEdit true, to edit the field on the caret line. type is matched
        /// case-insensitively, so "SR" gives Sound, and any unrecognized key falls back to Book,
        /// the same as "book".
        /// </summary>
        private void EditControlField(string type, bool bEdit = false)
        {
            helpers oHelper = new helpers();
            frmFixedElementsController.ActionItems type_answer = frmFixedElementsController.ActionItems.Book;
            switch (type.ToLower())
            {
                case "book":
                    type_answer = frmFixedElementsController.ActionItems.Book;
                    break;

                case "sr":
                    type_answer = frmFixedElementsController.ActionItems.Sound;
                    break;

                case "vm":
                    type_answer = frmFixedElementsController.ActionItems.Visual;
                    break;

                case "score":
                    type_answer = frmFixedElementsController.ActionItems.Score;
                    break;

                case "cr":
                    type_answer = frmFixedElementsController.ActionItems.Serial;
                    break;

                case "er":
                    type_answer = frmFixedElementsController.ActionItems.ER;
                    break;

                case "cartor":
                    type_answer = frmFixedElementsController.ActionItems.Map;
                    break;

                case "mm":
                    type_answer = frmFixedElementsController.ActionItems.Mixed;
                    break;

                case "edit":
                    type_answer = frmFixedElementsController.ActionItems.Edit;
                    break;

                default:
                    type_answer = frmFixedElementsController.ActionItems.Book;
                    break;
            }

            // Any exception in either path, including one thrown by parsing a short line, is shown
            // as a message box.
            try
            {
                if (bEdit == false)
                    {

                    frmFixedElementsController frmfe = new frmFixedElementsController();
                    frmfe.MarcEditor_Window = this;

                    // The only check on the entered label is IsNumeric. A numeric label becomes
                    // gfield and the editor opens empty with the chosen material type, while a
                    // non-numeric label aborts.
                    string sField = oHelper.InputBox(Window, "Input 006 or 008", "Enter the field number you wish to insert (i.e. 008)", "");

                    if (oHelper.IsNumeric(sField, "") == true)
                    {
                        frmfe.gfield = sField;
                    }
                    else
                    {
                        oHelper.MessageBox(this, "The insert field must be an 006 or 008 field.  Entered field label is invalid.", "User input error", false, false);
                        return;
                    }

                    frmfe.Window.Center();
                    frmfe.ShowWindow(this);
                    frmfe.LoadData("", type_answer, "");
                }
                else
                {
                    frmFixedElementsController frmfe = new frmFixedElementsController();
                    frmfe.MarcEditor_Window = this;

                    string sLine = "", ldr = "";
                    // With bJustSelected false this reads the whole caret line plus the leader
                    // found above it, and both go to LoadData.
                    GetTextFromEditor(ref sLine, ref ldr, rEdit, false);

                    string sField = "";

                    // Characters 1-3 follow the leading '=' of a mnemonic line, so "=008  ..."
                    // gives "008". An empty line leaves sField empty and fails IsNumeric, and a
                    // non-empty line shorter than four characters throws into the catch.
                    if (!String.IsNullOrEmpty(sLine))
                    {
                        //Line parsing to get determine controlField information..
                        sField = sLine.Substring(1, 3);
                    }

                    if (oHelper.IsNumeric(sField, "") == true)
                    {
                        frmfe.gfield = sField;
                        frmfe.Window.Center();
                        frmfe.ShowWindow(this);
                        // Edit mode always passes ActionItems.Edit, whatever type_answer was
                        // chosen above.
                        frmfe.LoadData(sLine, frmFixedElementsController.ActionItems.Edit, ldr);
                    }
                    else
                    {
                        oHelper.MessageBox(this, "Field doesn't appear to be an 006/008 field.", "Fixed Field Edit Error",
                            false, false);
                    }
                }
            }
            catch (Exception e)
            {
                oHelper.MessageBox(this, e.Message, "Error", false, false);
            }
        }

		/// <summary>
		/// Repaints the text view's whole frame with its background color in the current graphics
		/// context. When the selection is empty, it then fills a light highlight over the layout
		/// manager's bounding rect for the caret range. It draws only while a graphics context is
		/// current and returns without drawing when there is none.
		/// </summary>
		internal void HighlightCurrentLine(NSTextView txtEdit)
		{

			helpers oHelper = new helpers();


			NSArray arrBefore = txtEdit.SelectedRanges;
			NSString str = (NSString)txtEdit.Value;
			string sStart = str.ToString();

			NSRange lineRange = new NSRange();

            if (arrBefore.Count > 0)
            {
                // Only the first selected range is considered.
                NSRange selRange = arrBefore.GetItem<NSValue>(0).RangeValue;
                if (selRange.Length == 0)
                {
                    lineRange = str.LineRangeForRange(new NSRange(selRange.Location + selRange.Length, 0));
                    string sLine = sStart.Substring((int)lineRange.Location, (int)lineRange.Length);

                    NSRange lineREF = new NSRange(selRange.Location, selRange.Length);

                    NSLayoutManager lm = txtEdit.LayoutManager;
                    NSTextContainer tc = txtEdit.TextContainer;

                    // We will draw highlight only if the selectedRange.length is zero. (i.e. :
                    // The user is not selecting text on the screen)
                    if (txtEdit.TextStorage != null)
                    {
                        //-------------------------------------------------
                        // Get highlight glyph rect box
                        //-------------------------------------------------           
                        CGRect glyphRect = lm.BoundingRectForGlyphRange(lineREF, tc);

                        CGContext ctx = NSGraphicsContext.CurrentContext?.CGContext;

                        if (ctx == null)
                        {
                            return;
                        }

                        ctx.SetFillColor(txtEdit.BackgroundColor.CGColor);
                        ctx.FillRect(new CGRect(txtEdit.Frame.Location, txtEdit.Frame.Size));
                        // The highlight color, RGB (0.96, 0.96, 0.97), is filled after the
                        // background so it sits on top of it.
                        ctx.SetFillColor(new CGColor(0.96f, 0.96f, 0.97f, 1.00f));
                        ctx.FillRect(glyphRect);
                    }
                }
                else
                {
                    // With a non-empty selection only the background is repainted, which covers
                    // any highlight drawn earlier.
                    CGContext ctx = NSGraphicsContext.CurrentContext?.CGContext;

                    if (ctx == null)
                    {
                        return;
                    }

                    ctx.SetFillColor(txtEdit.BackgroundColor.CGColor);
                    ctx.FillRect(new CGRect(txtEdit.Frame.Location, txtEdit.Frame.Size));
                }
            }
            else
            {
                // With no selection at all, only the background is repainted.
                CGContext ctx = NSGraphicsContext.CurrentContext?.CGContext;

                if (ctx == null)
                {
                    return;
                }

                ctx.SetFillColor(txtEdit.BackgroundColor.CGColor);
                ctx.FillRect(new CGRect(txtEdit.Frame.Location, txtEdit.Frame.Size));
            }
        }

		/// <summary>
		/// Fills sLine with either the selected text or the whole line holding the end of the
		/// selection. It fills sLDR with the leader data from the nearest "=LDR" or "=000" line
		/// above. Both outputs are reset to empty first, so a caller always gets empty strings when
		/// nothing matches.
		/// </summary>
		private void GetTextFromEditor(ref string sLine, ref string sLDR, NSTextView txtEdit, bool bJustSelected = false)
		{
			sLine = "";
			sLDR = "";

			helpers oHelper = new helpers();

			NSArray arrBefore = txtEdit.SelectedRanges;
			NSString str = (NSString)txtEdit.Value;
			string sStart = str.ToString();

			NSRange lineRange = new NSRange();
			NSRange tmp_lineRange = lineRange;
			string tmp_sLine = "";

			// If the view reports no selected range, both outputs stay empty.
			if (arrBefore.Count > 0)
			{
				NSRange selRange = arrBefore.GetItem<NSValue>(0).RangeValue;
				// With bJustSelected true and an empty selection, neither branch runs and sLine
				// stays empty.
				if (bJustSelected && selRange.Length > 0)
				{
					sLine = sStart.Substring((int)selRange.Location, (int)selRange.Length);
				}
				else if (bJustSelected == false)
				{
					// The line range is taken at the end of the selection, so a multi-line
					// selection yields its last line.
					lineRange = str.LineRangeForRange(new NSRange(selRange.Location + selRange.Length, 0));
					sLine = sStart.Substring((int)lineRange.Location, (int)lineRange.Length);
				}

				// The scan starts with the line above the current one, so the current line itself
				// is never tested. When only the selection was taken, lineRange keeps location 0
				// and the scan does not run.
				tmp_lineRange = lineRange;
				// Steps up one line at a time by asking for the line that holds the character just
				// before the current line's start, and stops once that start is at position 1 or
				// less.
				while (tmp_lineRange.Location - 1 > 0)
				{
					tmp_lineRange = str.LineRangeForRange(new NSRange(tmp_lineRange.Location - 1, 0));
					tmp_sLine = sStart.Substring((int)tmp_lineRange.Location, (int)tmp_lineRange.Length);

					if (tmp_sLine.StartsWith("=LDR") || tmp_sLine.StartsWith("=000"))
					{
						// Drops the first six characters, so "=LDR  00000nam" yields "00000nam".
						sLDR = tmp_sLine.Substring(6);
						break;
					}
				}
			}
		}

        /// <summary>
        /// Each fixed-field menu item passes a material-type key to EditControlField; only this
        /// edit item sets bEdit, and the others insert a new field.
        /// </summary>
        void MnuEdit006Edit_Activated(object sender, EventArgs e)
        {
            EditControlField("edit", true);
        }

        void MnuEdit006SR_Activated(object sender, EventArgs e)
        {
            EditControlField("sr");
        }
        void MnuEdit006VM_Activated(object sender, EventArgs e)
        {
            EditControlField("vm");
        }

        void MnuEdit006MM_Activated(object sender, EventArgs e)
        {
            EditControlField("mm");
        }

        void MnuEdit006Score_Activated(object sender, EventArgs e)
        {
            EditControlField("score");
        }

        void MnuEdit006ER_Activated(object sender, EventArgs e)
        {
            EditControlField("er");
        }
        void MnuEdit006CartoR_Activated(object sender, EventArgs e)
        {
            EditControlField("cartor");
        }

        void MnuEdit006CR_Activated(object sender, EventArgs e)
        {
            EditControlField("cr");
        }
        void MnuEdit006Book_Activated(object sender, EventArgs e)
        {
            EditControlField("book");
        }

        /// <summary>
        /// Runs microlif normalization on a saved copy of the editor text. NormalizeMicrolif takes
        /// the path by ref and returns an undo string; only a non-blank string registers a special
        /// undo, while the completion message is shown either way.
        /// </summary>
        void MnuToolsNormalizeMicrolif_Activated(object sender, EventArgs e)
        {
			helpers oHelper = new helpers();

			string tFile = oHelper.GenerateTempFile();
			SaveFile(tFile, false, false);

			meedit60.meedit60 medit = oHelper.CreateMEditObject(null);
			medit.FileEncoding = this.pEncoding;

			string sUndo = "";
			sUndo = medit.NormalizeMicrolif(ref tFile);

            if (sUndo.Trim().Length > 0)
				oHelper.SetSpecialUndo(this, 1, sUndo, tFile);

			oHelper.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure", false, false);
        }

        /// <summary>
        /// RemoveEmptyField_Subfield fills iRemoved with the number of removals. Undo is registered
        /// only when that count is above zero and an undo string came back, and the message shows
        /// the count either way, for example "Process identified 0 removals.".
        /// </summary>
        void MnuToolsRemoveEmptyFields_Subfields_Activated(object sender, EventArgs e)
        {
			helpers oHelper = new helpers();

			string tFile = oHelper.GenerateTempFile();
			SaveFile(tFile, false, false);

			meedit60.meedit60 medit = oHelper.CreateMEditObject(null);
			medit.FileEncoding = this.pEncoding;

			string sUndo = "";
			int iRemoved = 0;
			sUndo = medit.RemoveEmptyField_Subfield(ref tFile, ref iRemoved);

            if (iRemoved > 0 && sUndo.Trim().Length > 0)
				oHelper.SetSpecialUndo(this, iRemoved, sUndo, tFile);

			oHelper.MessageBox(this, "Process identified " + iRemoved.ToString() + " removals.", "Fix Mnemonic Structure", false, false);
        }

		/// <summary>
		/// Same save, run and undo pattern as the microlif normalization, using NormalizeLC on the
		/// saved copy.
		/// </summary>
		void MnuToolsNormalizeLC_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();

			string tFile = oHelper.GenerateTempFile();
			SaveFile(tFile, false, false);

			meedit60.meedit60 medit = oHelper.CreateMEditObject(null);
			medit.FileEncoding = this.pEncoding;

			string sUndo = "";
			sUndo = medit.NormalizeLC(ref tFile);

			if (sUndo.Trim().Length > 0)
				oHelper.SetSpecialUndo(this, 1, sUndo, tFile);

			oHelper.MessageBox(this, "Data File has been Normalized.", "Fix Mnemonic Structure", false, false);
		}

		/// <summary>
		/// The window is loaded explicitly and filled from this editor by LoadForm before it is
		/// centered and shown.
		/// </summary>
		void MnuReportsValidateHeadings_Activated(object sender, EventArgs e)
		{
			frmValidateHeadingsController v = new frmValidateHeadingsController();
			v.LoadWindow();
			v.LoadForm(this);
			v.Window.Center();
			v.ShowWindow(this);
		}

		/// <summary>
		/// Both compile items call CompileFile and differ only in the integer mode they pass.
		/// </summary>
		void MnuFileCompileToUTF8_Activated(object sender, EventArgs e)
		{
			CompileFile(3);
		}

		void MnuFileCompileToMARC8_Activated(object sender, EventArgs e)
		{
			CompileFile(2);
		}

        /// <summary>
        /// The new-field window receives this editor as MarcEditor_Window before it is shown.
        /// </summary>
        void MnuToolsBuildNewField_Activated(object sender, EventArgs e)
        {
            frmBuildNewFieldController newField = new frmBuildNewFieldController();
            newField.MarcEditor_Window = this;
            newField.Window.Center();
            newField.ShowWindow(this);
        }

        void MnuEditShortcutsMarkRecords_Activated(object sender, EventArgs e)
        {
            MarkRecords();
        }

        /// <summary>
        /// Writes a copy of the editor text in which every "=LDR" line is preceded by a "# Record
        /// Number: N" comment and a blank line, counting records from 1. For example, the third
        /// leader becomes "# Record Number: 3", a blank line, then the leader line. The marked copy
        /// replaces the editor content through a special undo.
        /// </summary>
        private void MarkRecords()
        {
            helpers oHelper = new helpers();

            string sSource = oHelper.GenerateTempFile();
            string tFile = oHelper.GenerateTempFile();

            SaveFile(sSource, false, false);
            // The saved source is read and the marked copy is written with the same
            // EditorEncoding.
            StreamReader sr = new StreamReader(sSource, EditorEncoding, false);
            StreamWriter sw = new StreamWriter(tFile, false, EditorEncoding);

            int iCount = 0;
            string Record_Buffer = "";
            string sData = "";
            bool bFound = false;
            while (sr.Peek() > -1)
            {
                sData = sr.ReadLine();

                // Blank lines are not added to the buffer; they only trigger a flush below.
                if (sData.Trim().Length > 0)
                {
                    if (sData.StartsWith("=LDR"))
                    {
                        iCount++;
                        sData = "# Record Number: " + iCount + Environment.NewLine + Environment.NewLine + sData;
                        bFound = true;
                    }

                    Record_Buffer = Record_Buffer + sData + Environment.NewLine;

                }
                // A blank line or the end of input flushes the buffered record with WriteLine,
                // which adds the line break that keeps records separated. A run of blank lines
                // writes one empty line each, and the last non-blank line is caught by the Peek
                // check.
                if(sData.Trim().Length == 0 || sr.Peek() == -1)
                {
                    //Write out the data
                    sw.WriteLine(Record_Buffer);
                    Record_Buffer = "";
                }
            }
            sr.Close();
            sw.Close();

            // Undo is registered only if at least one leader line was found; the message below is
            // shown either way.
            if (bFound)
                oHelper.SetSpecialUndo(this, 1, sSource, tFile);

            oHelper.MessageBox(this, "Records have been marked.  Marked data has been created as comments and will not be present when compiling records back to MARC.",
                               "Mark Records", false, false);
        }
       
        void MnuToolsGenerateControlNumbers_Activated(object sender, EventArgs e)
        {
            frmGenerateControlNumberController frmGCC = new frmGenerateControlNumberController();
            frmGCC.MarcEditor_Window = this;
            frmGCC.Window.Center();
            frmGCC.ShowWindow(this);
        }

		/// <summary>
		/// Closes the current document. With unsaved changes (txt_change), a sheet offers Save,
		/// Cancel or Close. Every path except Cancel clears the editor text, both counts,
		/// Page_Table, File_Positions and the loaded file names, then starts a new log session.
		/// </summary>
		void MnuFileClose_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();


            if (txt_change)
            {

                NSAlert alert;

                alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Informational;
                alert.MessageText = "There is unsaved content in the MarcEditor.";
                alert.AddButton("Save");
                alert.AddButton("Cancel");
                alert.AddButton("Close");

                // NSAlert numbers buttons from 1000 in the order they were added: 1000 is Save,
                // 1001 is Cancel and 1002 is Close.
                switch (alert.RunSheetModal(this.Window))
                {
                    case 1000:
                        //close and save
                        MnuFileSave_Activated(this, new EventArgs());
                        EditForm.Value = "";
                        txt_change = false;
                        MaxPage = 0;
                        TotalRecords = 0;
                        this.Page_Table.Clear();
                        File_Positions.Clear();
                        Loaded_File = previewed_mrc_file_name = "";

                        CreateNewLogSession();
                        break;
                    case 1001:
                        //cancel. Does nothing.
                        break;
                    case 1002:
                        //close without save
                        EditForm.Value = "";
                        MaxPage = 0;
                        TotalRecords = 0;
                        this.Page_Table.Clear();
                        File_Positions.Clear();
                        Loaded_File = previewed_mrc_file_name = "";
                        txt_change = false;

                        CreateNewLogSession();
                        break;


                }
            }
            else
            {
                EditForm.Value = "";
                txt_change = false;
                MaxPage = 0;
                TotalRecords = 0;
                this.Page_Table.Clear();
                File_Positions.Clear();
                Loaded_File = previewed_mrc_file_name = "";
                CreateNewLogSession();
            }
		}

        /// <summary>
        /// Starts a new editor log when logging is on and does nothing otherwise. It closes the
        /// current log writer, deletes that log file if it is empty, and opens a new file in
        /// logging_editor_path, which defaults to LogDataPath. Any exception is swallowed, so
        /// closing a document never fails because of logging.
        /// </summary>
        void CreateNewLogSession()
        {
            helpers oHelper = new helpers();
            try
            {
                if (this.bRunLogging == true)
                {
                    if(this.logfilehandler != null)
                    {
                        // The file name is read from the writer's underlying FileStream before
                        // closing, so the empty-file check can find it afterwards.
                        string sFilename = ((FileStream)this.logfilehandler.BaseStream).Name;
						this.logfilehandler.Close();

						System.IO.FileInfo oInfo = new System.IO.FileInfo(sFilename);
                        // A zero-length log file is removed so closing a document with nothing
                        // logged leaves no file behind.
                        if(oInfo.Length == 0)
                        {
                            File.Delete(sFilename);
                        }

						string logfile_path = "";
						cxmlini.GetSettings(oHelper.XMLPath(), "settings", "logging_editor_path", oHelper.LogDataPath(), ref logfile_path);

						sFilename = oHelper.GenerateLogFile(logfile_path);
						logfilehandler = new StreamWriter(sFilename, false, this.pEncoding);
                    }
                    else
                    {
						// With no current writer, a new log file is simply opened at the
						// configured path.
						string logfile_path = "";
						cxmlini.GetSettings(oHelper.XMLPath(), "settings", "logging_editor_path", oHelper.LogDataPath(), ref logfile_path);
						string sFilename = oHelper.GenerateLogFile(logfile_path);

						logfilehandler = new StreamWriter(sFilename, false, this.pEncoding);

                        
                    }
                    
                }
            }
            catch
            { }
        }


        /// <summary>
        /// The call-number window receives this editor as MarcEditor_Window before it is centered
        /// and shown.
        /// </summary>
        void MnuToolsGenerateCallNumbers_Activated(object sender, EventArgs e)
        {
            frmOCLCClassifyController frmOCC = new frmOCLCClassifyController();
            frmOCC.MarcEditor_Window = this;
            frmOCC.Window.Center();
            frmOCC.ShowWindow(this);
        }

        void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
        {
            // The build-links window is wired to this editor the same way before it is shown.
            frmBuildLinksController bl = new frmBuildLinksController();
            bl.MarcEditor_Window = this;
            bl.Window.Center();
            bl.ShowWindow(this);
        }
    }
}
