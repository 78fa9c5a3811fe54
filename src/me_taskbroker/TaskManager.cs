/*
 * RunTaskBroker turns the tasks into string arrays and then feeds work files through RunRange.
 * RunRange walks the task list, expands loop blocks and hands each ordinary task to RunTask.
 * RunTask builds a fresh engine and calls the engine method named by the task's first column. It
 * returns whichever file now holds the data and deletes the one that was replaced. Per-task
 * counts, run flags and notes live in parallel arrays indexed like lTasks and are turned into the
 * result message only after the last buffer. Each engine logs into msLog, which CopyLog drains
 * into LogFileHandle straight after the task, with record numbers shifted by iRecordOffset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ME = meedit60.meedit60;
using static meedit60.meedit60;

namespace me_taskbroker
{
    /// <summary>
    /// Signature shared by StartedRecord and CompletedRecord.
    /// </summary>
    public delegate void ProcessedRecord(object sender, EventArgs e);

    /// <summary>
    /// Runs a task list (each task a string[] of the tab-separated columns of its task line) over
    /// a mnemonic file through the record-edit engine, the way the window that wrote the line
    /// runs it. The records go through in buffers of RECORDS_TO_BUFFER, each buffer taking every
    /// task in turn; when the task list overrides the broker (OverrideBroker), ProcessByFile is
    /// set and each task runs over the whole file before the next.
    /// </summary>
    public class TaskManager
    {
        /// <summary>
        /// Records per buffer; ReadBuffer stops reading once this many are complete.
        /// </summary>
        public const int RECORDS_TO_BUFFER = 500;

        /// <summary>
        /// In buffered runs both events fire once per buffer, around the whole task list; when
        /// ProcessByFile is set they fire once per task instead, with CurrentTaskProcess already
        /// holding the task name.
        /// </summary>
        public event ProcessedRecord StartedRecord;
        public event ProcessedRecord CompletedRecord;

        /// <summary>
        /// Engine settings that NewEngine copies onto every new engine; FileEncoding also picks,
        /// through WriteEncoding, the encoding used to read and write buffers.
        /// </summary>
        public Encoding FileEncoding { get; set; }
        public bool EnforceNormalization { get; set; }
        public NormalizationForm UseNormalization { get; set; }
        public bool MARC21Rules { get; set; }
        public bool g880SpecialRules { get; set; }
        /// <summary>
        /// Optional; when null, each engine's log is still collected but discarded.
        /// </summary>
        public StreamWriter LogFileHandle { get; set; }
        public bool OverrideBroker { get; set; }
        /// <summary>
        /// LinkedDataRulesFilePath only appears in the LINKEDDATA note; the two Abbrev files feed
        /// RDAHELPER, and SmartCharactersFile overrides the CLEANSMARTCHARACTERS list.
        /// </summary>
        public string LinkedDataRulesFilePath { get; set; }
        public string AbbrevFieldFile { get; set; }
        public string AbbrevFile { get; set; }
        public string SmartCharactersFile { get; set; }
        /// <summary>
        /// Overwritten from OverrideBroker at the start of every RunTaskBroker call, so setting it
        /// beforehand does not choose the mode.
        /// </summary>
        public bool ProcessByFile { get; set; }
        /// <summary>
        /// Name of the task running now, set just before StartedRecord fires in by-file runs.
        /// </summary>
        public string CurrentTaskProcess { get; set; } = "";

        /// <summary>
        /// iCounts, bRan and sNotes are indexed like lTasks and sized to it in RunTaskBroker;
        /// counts keep adding up across buffers.
        /// </summary>
        private List<string[]> lTasks;
        private int[] iCounts;
        private bool[] bRan;
        private string[] sNotes;
        /// <summary>
        /// Total records of the buffers already finished, for example 500 once the first full
        /// buffer is done; it stays 0 in by-file runs.
        /// </summary>
        private int iRecordOffset;
        /// <summary>
        /// The stream the current engine logs into; NewEngine replaces it, so CopyLog must run for
        /// a task before the next engine is made.
        /// </summary>
        private MemoryStream msLog;

        /// <summary>
        /// sSource is read and left as it is; sMergeFile receives the result, sErrorMessage the
        /// results of each task (and the tasks that could not run), iErrorCode the number of
        /// changes (-1 when the source is missing). Returns true when something changed.
        /// </summary>
        public bool RunTaskBroker(string sSource, ArrayList arrTasks, ref string sMergeFile, ref string sErrorMessage, ref int iErrorCode)
        {
            sErrorMessage = "";
            iErrorCode = 0;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                sErrorMessage = "The file to process could not be found: " + sSource;
                iErrorCode = -1;
                return false;
            }
            lTasks = new List<string[]>();
            foreach (object oTask in arrTasks)
                lTasks.Add(oTask as string[] ?? Convert.ToString(oTask).Split('\t'));
            iCounts = new int[lTasks.Count];
            bRan = new bool[lTasks.Count];
            sNotes = new string[lTasks.Count];
            Encoding enc = WriteEncoding(FileEncoding);
            ProcessByFile = OverrideBroker;
            iRecordOffset = 0;
            // The merge path is set before either branch runs, and the file is deleted again when
            // no task changed anything.
            sMergeFile = NewFile(sSource);

            if (ProcessByFile)
            {
                string sWork = NewFile(sSource);
                // The source is copied first because RunTask deletes each file it replaces, so the
                // first task to produce new output would otherwise delete the source itself.
                File.Copy(sSource, sWork, true);
                // Events are raised per task here, since there is only one pass over the whole
                // list.
                sWork = RunRange(sWork, 0, lTasks.Count, true);
                File.Copy(sWork, sMergeFile, true);
                File.Delete(sWork);
            }
            else
            {
                // The reader uses a byte order mark when there is one and otherwise decodes with
                // the write encoding; the writer collects the processed buffers one after another.
                using (StreamReader sr = new StreamReader(sSource, enc, true))
                using (StreamWriter sw = new StreamWriter(sMergeFile, false, enc))
                {
                    int iRecs;
                    List<string> lBuffer;
                    // ReadBuffer returns an empty list only at end of file, which ends the loop.
                    while ((lBuffer = ReadBuffer(sr, out iRecs)).Count > 0)
                    {
                        string sWork = NewFile(sSource);
                        // Each buffer gets its own work file, so RunTask can delete and replace it
                        // without touching the source.
                        File.WriteAllLines(sWork, lBuffer, enc);
                        StartedRecord?.Invoke(this, EventArgs.Empty);
                        sWork = RunRange(sWork, 0, lTasks.Count, false);
                        sw.Write(File.ReadAllText(sWork, enc));
                        File.Delete(sWork);
                        // This is advanced only after the buffer's tasks, so every CopyLog call
                        // during the buffer used the offset of the buffers before it: record 3 of
                        // the second full buffer is logged as 503.
                        iRecordOffset += iRecs;
                        CompletedRecord?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            StringBuilder sbMessage = new StringBuilder();
            // A task's results line appears only if the task ran at least once, and any note (a
            // failure, a skipped or an unknown task) follows it; iErrorCode becomes the total of
            // all counts.
            for (int i = 0; i < lTasks.Count; i++)
            {
                iErrorCode += iCounts[i];
                if (bRan[i])
                    sbMessage.Append(Message(lTasks[i], iCounts[i]) + "\n\n");
                if (sNotes[i] != null)
                    sbMessage.Append(sNotes[i] + "\n\n");
            }
            sErrorMessage = sbMessage.ToString();
            // With nothing changed, the caller gets an empty merge path and false, while
            // sErrorMessage still carries any notes.
            if (iErrorCode == 0)
            {
                File.Delete(sMergeFile);
                sMergeFile = "";
            }
            return iErrorCode > 0;
        }

        /// <summary>
        /// Reads the lines of up to RECORDS_TO_BUFFER records (a record ends at a blank line).
        /// </summary>
        private static List<string> ReadBuffer(StreamReader sr, out int iRecs)
        {
            List<string> lLines = new List<string>();
            bool bInRecord = false;
            string sLine;
            iRecs = 0;
            // A record closes at the first blank line after a non-blank one; further blank lines
            // are kept in the buffer but count nothing. Reading stops straight after the blank
            // line that closes record 500, so that line stays with this buffer.
            while (iRecs < RECORDS_TO_BUFFER && (sLine = sr.ReadLine()) != null)
            {
                lLines.Add(sLine);
                if (sLine.Trim().Length > 0)
                    bInRecord = true;
                else if (bInRecord)
                {
                    iRecs++;
                    bInRecord = false;
                }
            }
            // A last record with no blank line after it still counts, so a file that ends in the
            // middle of a record still gives the right offset.
            if (bInRecord)
                iRecs++;
            return lLines;
        }

        /// <summary>
        /// Runs tasks iFrom..iTo-1 on sFile and returns the file that holds the result. A
        /// "#STARTLOOP:xN" ... "#ENDLOOP" block runs N times; "#STARTLOOP:r" repeats it until a
        /// pass changes nothing (at most N times, 100 when no N is given). Other "#" lines are
        /// markers.
        /// </summary>
        private string RunRange(string sFile, int iFrom, int iTo, bool bEvents)
        {
            for (int i = iFrom; i < iTo; i++)
            {
                string sName = Col(lTasks[i], 0).Trim();
                if (sName.StartsWith("#STARTLOOP:", StringComparison.OrdinalIgnoreCase))
                {
                    // Finds the matching #ENDLOOP by depth, counting nested #STARTLOOP lines;
                    // without a match, iEnd runs to iTo and the loop body reaches the end of the
                    // range.
                    int iEnd = i + 1;
                    for (int iDepth = 1; iEnd < iTo; iEnd++)
                    {
                        string s = Col(lTasks[iEnd], 0).Trim().ToUpper();
                        iDepth += s.StartsWith("#STARTLOOP:") ? 1 : (s.StartsWith("#ENDLOOP") ? -1 : 0);
                        if (iDepth == 0)
                            break;
                    }
                    // The character after the colon picks the kind of loop and is never read as
                    // part of the count: "#STARTLOOP:x5" gives 5 passes, "#STARTLOOP:r" up to 100,
                    // and "#STARTLOOP:x" or an unreadable count gives 1.
                    bool bRepeat = sName.Substring(11).ToLower().StartsWith("r");
                    int iTimes;
                    if (sName.Length < 13 || !int.TryParse(sName.Substring(12).Trim(), out iTimes))
                        iTimes = bRepeat ? 100 : 1;
                    for (int n = 0; n < iTimes; n++)
                    {
                        // The check uses the sum of all task counts, so a change made by any task
                        // in the body keeps the loop going.
                        int iBefore = Total();
                        sFile = RunRange(sFile, i + 1, iEnd, bEvents);
                        if (bRepeat && Total() == iBefore)
                            break;
                    }
                    // Setting i to the #ENDLOOP index lets the outer i++ step past it; when no
                    // #ENDLOOP was found, i becomes iTo and the range ends.
                    i = iEnd;
                    continue;
                }
                // This also skips a stray #ENDLOOP that has no opening line.
                if (sName.StartsWith("#"))
                    continue;
                CurrentTaskProcess = sName;
                if (bEvents)
                    StartedRecord?.Invoke(this, EventArgs.Empty);
                // A failing task leaves sFile as it was and the remaining tasks still run; in
                // buffered runs the note is rewritten for each buffer that fails, and each failure
                // writes a log line with -1 as its record number.
                try
                {
                    sFile = RunTask(i, sFile);
                }
                catch (Exception ex)
                {
                    sNotes[i] = "Task could not be run: " + string.Join("\t", lTasks[i]) + "\n" + ex.Message;
                    if (LogFileHandle != null)
                        LogFileHandle.WriteLine("-1\tTask could not be run\t" + string.Join(" ", lTasks[i]) + "\t" + ex.Message);
                }
                if (bEvents)
                    CompletedRecord?.Invoke(this, EventArgs.Empty);
            }
            return sFile;
        }

        private int Total()
        {
            int n = 0;
            foreach (int i in iCounts)
                n += i;
            return n;
        }

        /// <summary>
        /// Applies task i to sFile; returns the file holding the result (sFile itself when the
        /// engine edits in place or nothing was written).
        /// </summary>
        private string RunTask(int i, string sFile)
        {
            string[] t = lTasks[i];
            // A fresh engine for each task, so option settings and the log stream are never shared
            // between tasks.
            ME oEdit = NewEngine();
            // The engine methods get sSrc by reference, so sFile keeps the input path whatever
            // they do to it.
            string sSrc = sFile;
            string sOut = "";
            bool bInPlace = false;
            bool bFound = false;
            int iCount = 0;
            switch (Col(t, 0).Trim().ToUpper())
            {
                case "ADD":
                {
                    // The engine receives a mnemonic line: "=" and the tag, two spaces, then the
                    // data; a non-blank column 4 selects the overload that also takes that text.
                    string sField = "=" + Col(t, 1) + "  " + Col(t, 2);
                    if (Col(t, 4).Trim().Length > 0)
                        sOut = oEdit.AddField(ref sSrc, ref sField, Int(Col(t, 3)), Col(t, 4), ref iCount, true);
                    else
                        sOut = oEdit.AddField(ref sSrc, ref sField, Int(Col(t, 3)), ref iCount);
                    break;
                }
                case "DELETE":
                {
                    string sField = "=" + Col(t, 1);
                    string sFind = Col(t, 2);
                    // Column 6 chooses the batch delete; otherwise columns 4, 5, 7 and 8 are
                    // passed as flags, and column 3 as a number (0 when it is not numeric).
                    if (Bool(Col(t, 6)))
                        sOut = oEdit.DeleteFieldBatch(ref sSrc, ref sField, ref sFind, Int(Col(t, 3)), ref iCount);
                    else
                        sOut = oEdit.DeleteField(ref sSrc, ref sField, ref sFind, Int(Col(t, 3)), Bool(Col(t, 4)), Bool(Col(t, 5)), ref iCount, true, Bool(Col(t, 7)), Bool(Col(t, 8)));
                    break;
                }
                case "COPY":
                {
                    bool bRegex = Bool(Col(t, 6));
                    // The regex text in column 5 is passed only when column 6 is true; otherwise
                    // that option is empty.
                    string[] sOption = { "=" + Col(t, 1), "=" + Col(t, 2), Bool(Col(t, 3)) ? "true" : "false", bRegex ? "true" : "false", bRegex ? Col(t, 5) : "", Col(t, 7) };
                    string sFind = Col(t, 4);
                    sOut = oEdit.Copy_Fields(ref sSrc, ref sOption, ref sFind, ref iCount, true);
                    break;
                }
                case "EDITFIELD":
                {
                    string sTag = Col(t, 1);
                    string sFind = Col(t, 2);
                    string sReplace = Col(t, 4);
                    // Control tags carry column 5 after a bar, so tag 008 with column 5 "2" is
                    // sent as "008|2".
                    if (IsControl(sTag))
                        sTag += "|" + Col(t, 5);
                    sOut = oEdit.Edit_Field(ref sSrc, ref sTag, ref sFind, ref sReplace, Int(Col(t, 3)), ref iCount, true);
                    break;
                }
                case "INDICATOR":
                {
                    string[] sIndicator = { "=" + Col(t, 1), Col(t, 2), Col(t, 3), Col(t, 4) };
                    sOut = oEdit.Change_Indicators(ref sSrc, ref sIndicator, ref iCount, true);
                    break;
                }
                case "SUBFIELD_EDIT":
                {
                    // Column 5 is "mode|compare"; with no bar the comparison defaults to
                    // CaseInsesitive, and both regex comparisons first send the find text in
                    // column 4 through fixRegEx.
                    string[] sSpecial = Col(t, 5).Split('|');
                    int iCompare = sSpecial.Length > 1 ? Int(sSpecial[1]) : (int)ME.TextCompare.CaseInsesitive;
                    bool bRegex = iCompare == (int)ME.TextCompare.RegexComparison || iCompare == (int)ME.TextCompare.Regexes_UseGroups;
                    string[] sOption = { "=" + Col(t, 1), Col(t, 2), Col(t, 3), bRegex ? oEdit.fixRegEx(Col(t, 4)) : Col(t, 4) };
                    int[] lOption = { Int(sSpecial[0]), iCompare };
                    bool bControl = IsControl(Col(t, 1));
                    // For data fields the subfield code loses any "$" ("$a" becomes "a"), and
                    // modes 101 and 102 fall back to mode 0 when column 3 starts with "^c" in
                    // either case.
                    if (!bControl)
                    {
                        sOption[1] = sOption[1].Replace("$", "");
                        if ((lOption[0] == 101 || lOption[0] == 102) && sOption[2].ToLower().StartsWith("^c", StringComparison.Ordinal))
                            lOption[0] = 0;
                    }
                    // Mode 103 goes to Advanced_Edit whatever the tag; the other modes go to
                    // control-field or subfield editing according to the tag.
                    if (lOption[0] == 103)
                        sOut = oEdit.Advanced_Edit(ref sSrc, ref sOption, ref lOption, ref iCount, true);
                    else if (bControl)
                        sOut = oEdit.Edit_ControlField(ref sSrc, ref sOption, ref iCount, true);
                    else
                        sOut = oEdit.Edit_Subfield(ref sSrc, ref sOption, ref lOption, ref iCount, true);
                    break;
                }
                case "SUBFIELD_REMOVE":
                {
                    string[] sSpecial = Col(t, 4).Split('|');
                    int iSpecial = Int(sSpecial[0]);
                    string[] sOption = { "=" + Col(t, 1), Col(t, 2), Col(t, 3), "  " };
                    // Mode 9 in column 4 is sent as 107 with a third option of 1; any other mode
                    // keeps its value with 0, so only 107, given directly or made from 9, reaches
                    // Remove_Subfield.
                    int[] lOption = { iSpecial == 9 ? 107 : iSpecial, sSpecial.Length > 1 ? Int(sSpecial[1]) : (int)ME.TextCompare.CaseInsesitive, iSpecial == 9 ? 1 : 0 };
                    if (lOption[0] == 107)
                        sOut = oEdit.Remove_Subfield(ref sSrc, ref sOption, ref lOption, ref iCount, true);
                    else
                        sOut = oEdit.Remove_Subfield_Text(ref sSrc, ref sOption, ref lOption, ref iCount, true);
                    break;
                }
                case "SWAP":
                {
                    // An empty column 2 becomes "**"; column 14 collapses to "0" or "1" (anything
                    // but "0" is "1"), and column 13 becomes "true" only when it reads 1.
                    string[] sOrig = { Col(t, 1), Col(t, 2).Length == 0 ? "**" : Col(t, 2), Col(t, 3), Col(t, 4), Col(t, 14) == "0" ? "0" : "1" };
                    string[] sMod = { Col(t, 5), Col(t, 6), Col(t, 7), Col(t, 11), Int(Col(t, 13)) == 1 ? "true" : "false" };
                    int[] lOption = { Int(Col(t, 8)), Int(Col(t, 9)), Int(Col(t, 10)), Int(Col(t, 12)) };
                    sOut = oEdit.Swap_Fields(ref sSrc, ref sOrig, ref sMod, ref lOption, ref iCount, true);
                    break;
                }
                case "REPLACE":
                {
                    string sFind = Col(t, 1);
                    string sReplace = Col(t, 2);
                    string sCon = Col(t, 4);
                    sOut = oEdit.Replace_Special(ref sSrc, ref sFind, ref sReplace, Int(Col(t, 3)), ref sCon, Int(Col(t, 5)), ref iCount, true);
                    break;
                }
                case "UPPERCASE":
                case "LOWERCASE":
                case "TITLECASE":
                case "INITIALCASE":
                case "INITIALCHARACTERCASE":
                {
                    // Column 1 names the target as tag and subfield, so "245$a" gives tag 245 and
                    // subfield a; without a "$" the task fails into a note.
                    string[] sPair = Col(t, 1).Split('$');
                    if (sPair.Length < 2)
                        throw new ArgumentException("Function requires a field/subfield pair.");
                    string sName = Col(t, 0).Trim().ToUpper();
                    // Each case name picks a pattern that splits the value into leading
                    // single-character groups and the rest, and a replacement template in the
                    // engine's ucase/lcase/titlecase form; the template goes through fixRegEx
                    // before use.
                    string sRegex = sName == "INITIALCHARACTERCASE" ? "(^.)(.)" : (sName == "INITIALCASE" ? "(.)(.)(.*)" : "(.)(.*)");
                    string sReplace = sName == "UPPERCASE" ? "$1ucase($+)" : sName == "LOWERCASE" ? "$1lcase($+)" : sName == "TITLECASE" ? "$1titlecase($2)" :
                        sName == "INITIALCASE" ? "$1ucase($2)lcase($3)" : "$1ucase($2)";
                    string[] sParams = { "=" + sPair[0], sPair[1], sRegex, oEdit.fixRegEx(sReplace) };
                    int[] lCompare = { (int)ME.TextCompare.vbBinaryCompare, (int)ME.TextCompare.vbTextCompare };
                    sOut = oEdit.Edit_Subfield(ref sSrc, ref sParams, ref lCompare, ref iCount, true);
                    break;
                }
                case "REPLACEHTMLENTITIES":
                    sOut = oEdit.ReplaceNRCNotations(sSrc, ref bFound, ref iCount, true);
                    break;
                case "REMOVEBLANKLINES":
                    sOut = oEdit.RemoveBlankLines(ref sSrc, ref iCount, true);
                    break;
                case "CLEANSMARTCHARACTERS":
                {
                    Hashtable htList = new Hashtable();
                    string sPrefix = "";
                    // SmartCharactersFile, when set, wins over column 1, which is otherwise
                    // resolved by ConfigFile; comment lines are kept here because they carry the
                    // section switch below.
                    foreach (string sLine in ReadList(string.IsNullOrEmpty(SmartCharactersFile) ? ConfigFile(Col(t, 1)) : SmartCharactersFile, false))
                    {
                        // From the first comment line naming both "basic" and "regex" onward,
                        // every key is stored with the "#regex_" prefix; for a repeated key the
                        // first line wins.
                        if (sLine.StartsWith("#") && sLine.ToLower().IndexOf("basic") > -1 && sLine.ToLower().IndexOf("regex") > -1)
                            sPrefix = "#regex_";
                        string[] s = sLine.Split('\t');
                        if (s.Length > 1 && !htList.ContainsKey(sPrefix + s[0]))
                            htList.Add(sPrefix + s[0], s[1]);
                    }
                    sOut = oEdit.CleanSmartCharaters(sSrc, htList, out bFound, out iCount, true);
                    // The clean methods edit the work file in place, so the output file they
                    // return is deleted after the switch instead of being kept.
                    bInPlace = true;
                    break;
                }
                case "CLEANISBDCHARACTERS":
                {
                    Hashtable htOptions = new Hashtable();
                    // Only lines with at least three tab columns count: key, regex pattern and
                    // replacement; several lines with the same key are kept in order under it.
                    foreach (string sLine in ReadList(ConfigFile(Col(t, 1)), true))
                    {
                        string[] s = sLine.Split('\t');
                        if (s.Length > 2)
                            AddOption(htOptions, s[0], s[1], s[2]);
                    }
                    sOut = oEdit.CleanISBDCharaters(sSrc, htOptions, ref bFound, ref iCount, true);
                    bInPlace = true;
                    break;
                }
                case "RDAHELPER":
                {
                    // Abbreviations (AbbrevFile: abbreviation, tab, expansion) are written out in
                    // full, as whole words, in the fields AbbrevFieldFile lists ("245$c", "300").
                    Hashtable htOptions = new Hashtable();
                    // Every abbreviation is added once for each field line; only the first tab
                    // column of a field line, trimmed, is used as the key.
                    foreach (string sField in ReadList(AbbrevFieldFile, true))
                    {
                        foreach (string sLine in ReadList(AbbrevFile, true))
                        {
                            string[] s = sLine.Split('\t');
                            // The pattern refuses a match right after a word character or a dot,
                            // and checks for no word character after it only when the abbreviation
                            // ends in a letter or digit: "p" gives (?<![\w.])p(?!\w), and "ed."
                            // gives (?<![\w.])ed\. with nothing after it. A "$" in the expansion
                            // is doubled so that it stays literal.
                            if (s.Length > 1 && s[0].Length > 0)
                                AddOption(htOptions, sField.Split('\t')[0].Trim(), "(?<![\\w.])" + Regex.Escape(s[0]) + (char.IsLetterOrDigit(s[0][s[0].Length - 1]) ? "(?!\\w)" : ""), s[1].Replace("$", "$$"));
                        }
                    }
                    sOut = oEdit.CleanISBDCharaters(sSrc, htOptions, ref bFound, ref iCount, true);
                    bInPlace = true;
                    break;
                }
                case "CONVERTTODECIMAL":
                    // This writes a new file, which the code after the switch then puts in place
                    // of sFile.
                    sOut = ConvertToDecimal(sSrc, Col(t, 1), ref iCount);
                    break;
                case "TASK_LIST":
                    // The lines of the nested list were put in its place when the list was read.
                    return sFile;
                case "LINKEDDATA":
                    // Nothing is counted and bRan stays false, so only this note reaches the
                    // message.
                    sNotes[i] = "Linked data task not run: no linked data service can be reached to build the links (rules file: " + LinkedDataRulesFilePath + ").";
                    return sFile;
                default:
                    sNotes[i] = "Unknown task, not run: " + string.Join("\t", t);
                    if (LogFileHandle != null)
                        LogFileHandle.WriteLine("-1\tUnknown task, not run\t\t" + string.Join(" ", t));
                    return sFile;
            }
            // Counts add to this task's counts from earlier buffers; the log is copied even when
            // nothing changed.
            bRan[i] = true;
            iCounts[i] += iCount;
            CopyLog(oEdit);
            // With no output file, the input is kept as it is.
            if (string.IsNullOrEmpty(sOut) || !File.Exists(sOut))
                return sFile;
            if (bInPlace)
            {
                File.Delete(sOut);
                return sFile;
            }
            // The input is deleted once the output replaces it, which is why the source file is
            // never handed to RunRange directly.
            File.Delete(sFile);
            return sOut;
        }

        /// <summary>
        /// The results line of a task, in the words its window uses.
        /// </summary>
        private static string Message(string[] t, int n)
        {
            switch (Col(t, 0).Trim().ToUpper())
            {
                case "ADD":
                    return "Add Field Results:\nField: " + Col(t, 1) + "\nField Data: " + Col(t, 2) + "\nResults: " + n + " fields were added.";
                case "DELETE":
                    // Only the part of column 2 before "{me_dedup_option}" is shown as the field
                    // data.
                    return "Delete Field Results:\nField: " + Col(t, 1) + "\nField Data: " + Col(t, 2).Split(new string[] { "{me_dedup_option}" }, StringSplitOptions.None)[0] +
                        "\nResults: " + n + " fields were deleted.";
                case "EDITFIELD":
                    return "Edit Field Results:\nField: " + Col(t, 1) + "\nFind: " + Col(t, 2) + "\nReplace: " + Col(t, 4) + "\nResults: " + n + " modifications where made.";
                case "COPY":
                    return "Copy Field Results:\nResults: " + n + " fields were modified.";
                case "INDICATOR":
                    return "Edit Indicator Results: " + (n > 0 ? n + " modifications were made." : "No modifications were made.");
                case "SUBFIELD_EDIT":
                    return "Subfield Edit Results: " + n + " modifications were made.";
                case "SUBFIELD_REMOVE":
                    return "Subfield Deletion Results: " + n + " modifications were made.";
                case "SWAP":
                    return "Swap Field Results: " + n + " modifications were made.";
                case "REPLACE":
                    return "Replace Results:\nFind: " + Col(t, 1) + "\nReplace: " + Col(t, 2) + "\nResults: " + n + " modifications were made.";
                default:
                    // Tasks without wording of their own are reported with their trimmed first
                    // column as the title.
                    return Col(t, 0).Trim() + " Results: " + n + " modifications were made.";
            }
        }

        private ME NewEngine()
        {
            ME oEdit = new ME("");
            oEdit.FileEncoding = FileEncoding;
            oEdit.EnforceNormalization = EnforceNormalization;
            oEdit.UseNormalization = UseNormalization;
            oEdit.MARC21Rules = MARC21Rules;
            oEdit.g880SpecialRules = g880SpecialRules;
            msLog = new MemoryStream();
            // The engine logs through a UTF-8 writer with no byte order mark over a new msLog, so
            // CopyLog can decode the bytes as they are.
            oEdit.LogFileHandle = new StreamWriter(msLog, new UTF8Encoding(false));
            return oEdit;
        }

        /// <summary>
        /// Copies the engine's change log to LogFileHandle with record numbers counted from the
        /// start of the file rather than of the buffer.
        /// </summary>
        private void CopyLog(ME oEdit)
        {
            // The flush pushes the engine's buffered lines into msLog; without it the copy below
            // could miss the last lines.
            oEdit.LogFileHandle.Flush();
            if (LogFileHandle == null)
                return;
            foreach (string sLine in Encoding.UTF8.GetString(msLog.ToArray()).Split('\n'))
            {
                int iTab = sLine.IndexOf('\t');
                int iRec;
                // Lines that start with a number and a tab are renumbered: record 3 with an offset
                // of 500 is written as 503 followed by the rest of the line. Other non-blank lines
                // pass unchanged, and trailing carriage returns are dropped from both.
                if (iTab > 0 && int.TryParse(sLine.Substring(0, iTab), out iRec))
                    LogFileHandle.WriteLine((iRec + iRecordOffset).ToString() + sLine.Substring(iTab).TrimEnd('\r'));
                else if (sLine.Trim().Length > 0)
                    LogFileHandle.WriteLine(sLine.TrimEnd('\r'));
            }
        }

        /// <summary>
        /// Every option is a regex; the table maps each key to a list that is created on first use
        /// and keeps the order in which options were added.
        /// </summary>
        private static void AddOption(Hashtable htOptions, string sKey, string sPattern, string sReplacement)
        {
            ME.ISBD_Options oOpt = new ME.ISBD_Options();
            oOpt.IsRegEx = true;
            oOpt.spattern = sPattern;
            oOpt.sreplacement = sReplacement;
            if (!htOptions.ContainsKey(sKey))
                htOptions.Add(sKey, new List<ME.ISBD_Options>());
            ((List<ME.ISBD_Options>)htOptions[sKey]).Add(oOpt);
        }

        /// <summary>
        /// The non-blank lines of a settings list (UTF-8), without "#" comment lines when
        /// bSkipComments; a missing file stops the task.
        /// </summary>
        private static List<string> ReadList(string sFile, bool bSkipComments)
        {
            // RunRange catches this exception and turns it into the task's note, so a missing list
            // stops only that task.
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                throw new FileNotFoundException("File not found: " + sFile);
            List<string> lLines = new List<string>();
            foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
            {
                if (sLine.Trim().Length > 0 && !(bSkipComments && sLine.StartsWith("#")))
                    lLines.Add(sLine);
            }
            return lLines;
        }

        /// <summary>
        /// A rooted path is used as given; anything else is appended directly to
        /// helpers().ConfigPath().
        /// </summary>
        private static string ConfigFile(string sName)
        {
            return Path.IsPathRooted(sName) ? sName : new Mac_MarcEdit.helpers().ConfigPath() + sName;
        }

        /// <summary>
        /// sValue "034:d:e:f:g": in each field with that tag, the coordinates in the four
        /// subfields (hemisphere letter, degrees, MMSS) become decimal degrees.
        /// </summary>
        private string ConvertToDecimal(string sFile, string sValue, ref int iCount)
        {
            string[] sParts = sValue.Split(':');
            if (sParts.Length < 5)
                throw new ArgumentException("Function requires the definition of a field and four coordinates.");
            Encoding enc = WriteEncoding(FileEncoding);
            int n = 0;
            string[] sLines = File.ReadAllLines(sFile, enc);
            for (int i = 0; i < sLines.Length; i++)
            {
                // Only lines that start with "=" and the tag are touched; all others are written
                // back unchanged.
                if (!sLines[i].StartsWith("=" + sParts[0]))
                    continue;
                // A value that cannot be converted leaves the whole line unchanged, because
                // sLines[i] is set only after every subfield succeeded; n counts each tagged line
                // that got through without an exception.
                try
                {
                    string[] sSubs = sLines[i].Split('$');
                    for (int j = 1; j < sSubs.Length; j++)
                    {
                        // IndexOf searches only elements 1 to 4, so the tag in element 0 never
                        // matches a subfield code.
                        if (sSubs[j].Length > 0 && Array.IndexOf(sParts, sSubs[j].Substring(0, 1), 1, 4) > 0)
                            sSubs[j] = sSubs[j].Substring(0, 1) + Degrees(sSubs[j].Substring(1));
                    }
                    sLines[i] = string.Join("$", sSubs);
                    n++;
                }
                catch
                {
                }
            }
            // The result goes to a new file in the same encoding, and RunTask then deletes sFile.
            string sOut = NewFile(sFile);
            File.WriteAllLines(sOut, sLines, enc);
            iCount = n;
            return sOut;
        }

        private static string Degrees(string p)
        {
            // A W or S hemisphere letter, in either case, gives "-", and anything else gives "+".
            // For example, "W0774500" is 077 degrees, 45 minutes and 00 seconds, so 77 + 45/60 + 0
            // = 77.75, written as "-077.7500".
            string sDir = p.ToLower().StartsWith("w") || p.ToLower().StartsWith("s") ? "-" : "+";
            p = p.Substring(1);
            // The last four characters are always minutes and seconds; fewer than five characters
            // after the letter throws an exception, and the caller leaves that line unchanged.
            string sMinSec = p.Substring(p.Length - 4);
            decimal dDegrees = Convert.ToDecimal(p.Substring(0, p.Length - 4), CultureInfo.InvariantCulture);
            return sDir + (dDegrees + Convert.ToDecimal(sMinSec.Substring(0, 2)) / 60 + Convert.ToDecimal(sMinSec.Substring(2)) / 3600).ToString("000.0000", CultureInfo.InvariantCulture);
        }

        private static bool IsControl(string sTag)
        {
            int iTag;
            // LDR in any case, or a number below 10, so "008" counts and "010" does not.
            return sTag.Trim().ToLower() == "ldr" || (int.TryParse(sTag.Trim(), out iTag) && iTag < 10);
        }

        private static int Int(string s)
        {
            int i;
            // Text that is not a number gives 0.
            return int.TryParse(s.Trim(), out i) ? i : 0;
        }

        private static bool Bool(string s)
        {
            // Only the text "true" is true, ignoring case and surrounding spaces.
            return s.Trim().ToLower() == "true";
        }
    }
}
