/*
 * Runs the editor through scripted sessions to check that saved tasks match the same edits done by
 * hand in the tool windows. The tasks are read from a tasks list and per-task files in the macros
 * folder under HOME. Each test writes its record file and task files first, then drives a session
 * with Harness.Run and compares the editor texts that session printed. The task editor tests copy,
 * paste, add and reopen task lines and check that saved lines come back unchanged. The last test
 * calls the task broker directly, once by record and once by file, and compares both outputs and
 * logs.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Two mnemonic records, each ending in a blank line. Only the first 245 contains colour
        /// and only the second has a 590, so each edit in the first test touches exactly one
        /// record.
        /// </summary>
        private const string Source = "=LDR  00000nam  2200000   4500\n=001  a1\n=245  10$aTitle colour\n\n=LDR  00000nam  2200000   4500\n=001  a2\n=245  10$aOther\n=590  \\\\$alocal\n\n";

        // Starts on a fresh HOME with a small file; returns its path.
        private static string Start()
        {
            string sFile = Path.Combine(Harness.Started(), "small.mrk");
            File.WriteAllText(sFile, Source);
            return sFile;
        }

        // The editor's text as the last show of the session printed it.
        private static string EditorText(string sOut)
        {
            // [^1] is the last printed text; when a session shows several times, [^2] and lower
            // indexes reach the earlier shows.
            return Harness.Texts(sOut)[^1];
        }

        [Fact]
        public void SavedTaskRunsFromTheTasksMenuLikeTheEditsByHandAndReportsAnUnknownLine()
        {
            string sFile = Start();
            // The by-hand run adds a 500, replaces colour with color and deletes the 590, the same
            // edits the task file lists, so its final text is the reference for the task run.
            string sByHand = EditorText(Harness.Run("click mnuToolsAddDeleteField\nset cmdAddDeleteField 500\nset txtAddDeleteFieldData \\\\$aNew note\nclick cmdAddDelete_AddField\nclose\n" +
                "click mnuEditReplace\nset txtReplaceFind colour\nset txtReplaceReplace color\nclick cmdReplaceAll\nclose\n" +
                "click mnuToolsAddDeleteField\nset cmdAddDeleteField 590\nclick cmdAddDelete_DeleteField\nclose\nshow\nquit\n", sFile));
            string sTasks = Path.Combine(Harness.Home, "marcedit35", "macros");
            Directory.CreateDirectory(sTasks);
            // The tasks list maps a menu name to its task file with a tab; that name becomes the
            // entry shown in mnuTaskMenu.
            File.WriteAllText(Path.Combine(sTasks, "_tasks.txt"), "Three edits\tthree.txt\n");
            // The FROBNICATE line sits between known lines, so the test shows that an unknown line
            // is reported and skipped while the DELETE line after it still runs.
            File.WriteAllText(Path.Combine(sTasks, "three.txt"), "ADD\t500\t\\\\$aNew note\t0\t\nREPLACE\tcolour\tcolor\t8\t\t8\nFROBNICATE\t245\nDELETE\t590\t\t2\tfalse\tfalse\tfalse\tfalse\tfalse\n");

            // The first show holds the text before the task and the second the text after it. The
            // last show comes after focus 2 and special undo, and should be the original.
            string sOut = Harness.Run("show\npick mnuTaskMenu Three edits\nshow\nfocus 2\nshow\nclick mnuEditSpecialUndo\nshow\nquit\n", sFile);

            Assert.Contains("mnuTaskMenu (NSMenu): [Three edits]", sOut);
            Assert.Contains("=500  \\\\$aNew note", sByHand);
            Assert.DoesNotContain("=590", sByHand);
            // Searching from the Results window onward keeps these messages from matching
            // elsewhere in the output.
            string sResults = sOut.Substring(sOut.IndexOf("window: NSWindow \"Results\""));
            Assert.Contains("Unknown task, not run: FROBNICATE\t245", sResults);
            // Two fields, because the ADD line adds one 500 to each of the two records.
            Assert.Contains("Results: 2 fields were added.", sResults);
            // [^2] is the show before the undo, so it is the task's result, and it must equal the
            // by-hand text.
            Assert.Equal(sByHand, Harness.Texts(sOut)[^2]);
            // The printed text ends without the final blank lines, so two newlines are appended
            // before comparing it with Source.
            Assert.Equal(Source, EditorText(sOut) + "\n\n");
        }

        [Fact]
        public void DecimalDegreesTaskAddsTheMinutesAndSecondsToTheDegrees()
        {
            string sFile = Start();
            // Overwrites the small file with one record whose 034 gives coordinates as a
            // hemisphere letter followed by degrees, minutes and seconds.
            File.WriteAllText(sFile, "=LDR  00000nam  2200000   4500\n=034  1\\$aa$dW0733015$eW0740000$fN0403045$gN0400000\n\n");
            string sTasks = Path.Combine(Harness.Home, "marcedit35", "macros");
            Directory.CreateDirectory(sTasks);
            File.WriteAllText(Path.Combine(sTasks, "_tasks.txt"), "Degrees\tdegrees.txt\n");
            // 034:d:e:f:g names the field and then the subfields to convert.
            File.WriteAllText(Path.Combine(sTasks, "degrees.txt"), "CONVERTTODECIMAL\t034:d:e:f:g\n");

            string sOut = Harness.Run("pick mnuTaskMenu Degrees\nfocus 2\nshow\nquit\n", sFile);

            // W0733015 is 73 degrees, 30 minutes, 15 seconds: 73 + 30/60 + 15/3600 = 73.50416,
            // rounded to 73.5042 and made negative for W. N0403045 gives 40 + 0.5 + 0.0125 =
            // +040.5125.
            Assert.Contains("=034  1\\$aa$d-073.5042$e-074.0000$f+040.5125$g+040.0000", EditorText(sOut));
        }

        [Fact]
        public void EditsCopiedAsTaskLinesAndPastedInTheTaskEditorRunLikeTheWindows()
        {
            string sFile = Start();
            // The four window edits form one format string whose {0} to {3} are the buttons, so
            // the same field values can either be processed in place or be copied as task lines.
            string sEdits = "click mnuToolsSwapFields\nset txtSwapFieldsOrigField 245\nset txtSwapFieldsOrigSubfields a\nset txtSwapFieldsModField 246\nset txtSwapFieldsModSubfields a\ncheck ckSwapFieldsCopySource on\nclick {0}\nclose\n" +
                "click mnuToolsEditIndicators\nset txtEditIndicatorsField 245\nset txtEditIndicatorsIndicator 10\nset txtEditIndicatorsReplaceIndicators 14\nclick {1}\nclose\n" +
                "click mnuToolsEditSubfields\nset txtEditSubfieldField 245\nset txtEditSubfieldSubfield a\nset txtEditSubfieldFieldData (T\\w+)\nset txtEditSubfieldReplaceWith [$1]\ncheck ckEditSubfieldsUseRegularExpressions on\nclick {2}\nclose\n" +
                "click mnuToolsCopyField\nset txtCopySource 001\nset txtCopyDestination 035\nclick {3}\nclose\n";
            // The reference run presses each window's process button and keeps the final editor
            // text.
            string sByHand = EditorText(Harness.Run(string.Format(sEdits, "cmdSwapFieldsProcess", "cmdEditIndicatorsProcess", "cmdEditSubfieldsReplaceText", "cmdCopyProcess") + "show\nquit\n", sFile));

            // the task clipboard lives as long as the process: lines copied earlier are pasted away first
            string sOut = Harness.Run("click mnuToolsManageTasks\nset txtTaskName Earlier\nclick cmdNew\nclick cmdPaste\nclose\nclose\n" + string.Format(sEdits, "cmdCopySwapTask", "cmdCopyIndicatorsTask", "cmdCopyReplaceTextTask", "cmdCopyCopyFieldTask") +
                "click mnuToolsManageTasks\nset txtTaskName Copied\nclick cmdNew\nclick cmdPaste\nclick cmdSave\nshow\nclose\nclose\npick mnuTaskMenu Copied\nfocus 2\nshow\nquit\n", sFile);

            // Four rows means only the four lines copied in this session reached the Copied task.
            Assert.Contains("tblTaskLines (NSTableView): 4 rows", sOut);
            // The indicators 10 became 14 and the regular expression wrapped the matched word in
            // brackets.
            Assert.Contains("=245  14$a[Title] colour", sByHand);
            // The second record's 001 was copied into a 035.
            Assert.Contains("=035  a2", sByHand);
            Assert.Equal(sByHand, EditorText(sOut));
        }

        [Fact]
        public void TaskEditorAddsLinesThroughTheWindowsAndEditsThemInPlace()
        {
            string sFile = Path.Combine(Harness.Started(), "three.mrk");
            // Three records that differ only in their 001, so the number of changed 245s can be
            // counted.
            File.WriteAllText(sFile, string.Concat(Array.ConvertAll(new[] { 1, 2, 3 }, i => "=LDR  00000nam  2200000   4500\n=001  r" + i + "\n=245  10$aTitle one.\n\n")));

            // Edit Field Data opens its window, and processing it adds a line. Upper Case takes
            // its argument through a plain input box. Row 0 is then reopened with cmdEdit and its
            // replacement changed to Label.
            string sOut = Harness.Run("click mnuToolsManageTasks\nset txtTaskName Caps\nclick cmdNew\n" +
                "pick cmbFunctions Edit Field Data\nclick cmdAdd\nset txtEditFieldField 245\nset txtEditFieldFind Title\nset txtEditFieldReplace Name\nclick cmdEditFieldProcess\n" +
                "pick cmbFunctions Upper Case\nclick cmdAdd\nset txtInput 245$a\nclick cmdOK\n" +
                "pick tblTaskLines 0\nclick cmdEdit\nset txtEditFieldReplace Label\nclick cmdEditFieldProcess\nclick cmdSave\nshow\nclose\nclose\npick mnuTaskMenu Caps\nfocus 2\nshow\nquit\n", sFile);

            // Editing in place keeps the row at index 0 and leaves two rows rather than appending
            // a third.
            Assert.Contains("tblTaskLines (NSTableView): 2 rows, selected -1\n  [0] EDITFIELD | 245 | Title | 1 | Label | \n  [1] UPPERCASE | 245$a\n", sOut);
            // Split length minus one counts the matches. Title became Label, then upper case
            // turned the whole $a into LABEL ONE., once in each record, giving three.
            Assert.Equal(3, EditorText(sOut).Split("=245  10$aLABEL ONE.").Length - 1);
        }

        [Fact]
        public void EachLineTypeEditedAndProcessedUnchangedComesBackTheSame()
        {
            Start();
            // One line for each task type, written exactly as the editor is expected to save it;
            // each line pairs with the button at the same index in arrButtons.
            string[] arrLines = { "ADD\t500\t\\\\$aNew note\t0\t", "DELETE\t500\tnote{me_dedup_option}keep\t2\ttrue\tfalse\tfalse\tfalse\tfalse", "EDITFIELD\t245\tTitle\t1\tName\t",
                "SUBFIELD_EDIT\t245\ta\t(T)(itle)\t$2\t0|256", "SUBFIELD_REMOVE\t590\ta\tlocal\t9|256", "INDICATOR\t245\t10\t\t14", "SWAP\t245\t10\ta\t\t246\t\ta\t1\t2\t0\t\t0\t0\t0",
                "COPY\t245\t246\ttrue\t(T\\w+)\t$1\ttrue\ttrue:3", "REPLACE\tcolour\tcolor\t16\t=245\t8" };
            string[] arrButtons = { "cmdAddDelete_AddField", "cmdAddDelete_DeleteField", "cmdEditFieldProcess", "cmdEditSubfieldsReplaceText", "cmdEditSubfieldsRemoveText",
                "cmdEditIndicatorsProcess", "cmdSwapFieldsProcess", "cmdCopyProcess", "cmdReplaceAll" };
            string sTasks = Path.Combine(Harness.Home, "marcedit35", "macros");
            Directory.CreateDirectory(sTasks);
            File.WriteAllText(Path.Combine(sTasks, "_tasks.txt"), "Each\teach.txt\n");
            File.WriteAllLines(Path.Combine(sTasks, "each.txt"), arrLines);
            // Opens the first task for editing. The loop then reopens each row and presses its
            // window's process button without changing any value.
            string sCommands = "click mnuToolsManageTasks\npick tblTasks 0\nclick cmdEdit\n";
            for (int i = 0; i < arrLines.Length; i++)
                sCommands += "pick tblTaskLines " + i + "\nclick cmdEdit\nclick " + arrButtons[i] + "\n";

            string sOut = Harness.Run(sCommands + "click cmdSave\nquit\n", Path.Combine(Harness.Home, "small.mrk"));

            Assert.DoesNotContain("error:", sOut);
            Assert.DoesNotContain("alert:", sOut);
            // Line-for-line equality shows that loading each line into its window and writing it
            // back loses nothing, including the empty tab-separated fields.
            Assert.Equal(arrLines, File.ReadAllLines(Path.Combine(sTasks, "each.txt")));
        }

        [Fact]
        public void BrokerBuffersRecordsAndCountsLogRecordsFromTheStartOfTheFile()
        {
            // Two records more than the buffer holds, so the by-record pass needs a second buffer
            // to finish.
            int iRecords = me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 2;
            string sSource = Path.Combine(Harness.NewHome(), "src.mrk");
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= iRecords; i++)
                sb.Append("=LDR  00000nam  2200000   4500\n=001  rec" + i + "\n=245  10$aTitle " + i + "\n\n");
            File.WriteAllText(sSource, sb.ToString());
            string sLog = Path.Combine(Harness.Home, "log.txt");
            ArrayList arrTasks = new ArrayList();
            // Task lines are passed already split on tabs, one string array per line in the
            // ArrayList.
            arrTasks.Add("INDICATOR\t245\t10\t\t00".Split('\t'));
            arrTasks.Add(new string[] { "REMOVEBLANKLINES" });
            string[] sResults = new string[2];
            int iCompleted = 0;
            for (int i = 0; i < 2; i++)
            {
                // Each pass gets a fresh broker. Only the second pass sets OverrideBroker, and the
                // assert below expects ProcessByFile to follow it.
                me_taskbroker.TaskManager oBroker = new me_taskbroker.TaskManager();
                oBroker.OverrideBroker = i == 1;
                // The counter is shared by both passes, so the total below covers both of them.
                oBroker.CompletedRecord += (s, e) => iCompleted++;
                string sMerge = "", sMessage = "";
                int iCode = 0;
                // The log is overwritten on each pass, and the writer is disposed before the log
                // is read back.
                using (StreamWriter sw = new StreamWriter(sLog, false))
                {
                    oBroker.LogFileHandle = sw;
                    Assert.True(oBroker.RunTaskBroker(sSource, arrTasks, ref sMerge, ref sMessage, ref iCode));
                }
                // iCode comes back as the number of records processed.
                Assert.Equal(iRecords, iCode);
                Assert.Equal(i == 1, oBroker.ProcessByFile);
                sResults[i] = File.ReadAllText(sMerge);
                // The line at index iRecords - 1 must begin with iRecords and a tab, so in both
                // modes the log numbers records from 1 at the start of the file.
                Assert.StartsWith(iRecords.ToString() + "\t", File.ReadAllLines(sLog)[iRecords - 1]);
            }
            // two buffers by record, then one step per task line by file
            Assert.Equal(4, iCompleted);
            // Both modes must give the same output, with each 245 indicator pair 10 turned to 00
            // and nothing else changed. The source file must stay unchanged.
            Assert.Equal(sResults[1], sResults[0]);
            Assert.Equal(sb.ToString().Replace("=245  10", "=245  00"), sResults[0]);
            Assert.Equal(sb.ToString(), File.ReadAllText(sSource));
        }
    }
}
