using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    public class TaskTests
    {
        private static string Records(int iCount)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= iCount; i++)
                sb.Append("=LDR  00000nam  2200000   4500\n=001  rec" + i + "\n=245  10$aTitle " + i + " colour\n" + (i % 2 == 0 ? "=590  \\\\$alocal\n" : "") + "\n");
            return sb.ToString();
        }

        private static ArrayList Tasks(params string[] sLines)
        {
            ArrayList arr = new ArrayList();
            foreach (string s in sLines)
                arr.Add(s.Split('\t'));
            return arr;
        }

        [Fact]
        public void BrokerRunsTheLinesAsTheWindowsWouldAndReportsAnUnknownLine()
        {
            string sSource = Path.Combine(Harness.NewHome(), "src.mrk");
            File.WriteAllText(sSource, Records(3));
            me_taskbroker.TaskManager oBroker = new me_taskbroker.TaskManager();
            string sMerge = "", sMessage = "";
            int iCode = 0;

            bool bChanged = oBroker.RunTaskBroker(sSource, Tasks("ADD\t500\t\\\\$aNote\t0\t", "REPLACE\tcolour\tcolor\t8\t\t8", "FROBNICATE\t245", "DELETE\t590\t\t2\tfalse\tfalse\tfalse\tfalse\tfalse"), ref sMerge, ref sMessage, ref iCode);

            string sResult = File.ReadAllText(sMerge);
            Assert.True(bChanged);
            Assert.Equal(3 + 3 + 1, iCode);
            Assert.Equal(3, CountOf(sResult, "=500  \\\\$aNote"));
            Assert.Equal(3, CountOf(sResult, " color"));
            Assert.DoesNotContain("=590", sResult);
            Assert.Contains("Unknown task, not run: FROBNICATE", sMessage);
            Assert.Contains("Results: 3 fields were added.", sMessage);
            Assert.Equal(Records(3), File.ReadAllText(sSource));
        }

        [Fact]
        public void BrokerBuffersRecordsAndCountsLogRecordsFromTheStartOfTheFile()
        {
            string sSource = Path.Combine(Harness.NewHome(), "src.mrk");
            File.WriteAllText(sSource, Records(me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 2));
            string sLog = Path.Combine(Harness.Home, "log.txt");
            ArrayList arrTasks = Tasks("INDICATOR\t245\t10\t\t00", "REMOVEBLANKLINES");
            string[] sResults = new string[2];
            int iCompleted = 0;
            for (int i = 0; i < 2; i++)
            {
                me_taskbroker.TaskManager oBroker = new me_taskbroker.TaskManager();
                oBroker.OverrideBroker = i == 1;
                oBroker.CompletedRecord += (s, e) => iCompleted++;
                string sMerge = "", sMessage = "";
                int iCode = 0;
                using (StreamWriter sw = new StreamWriter(sLog, false))
                {
                    oBroker.LogFileHandle = sw;
                    oBroker.RunTaskBroker(sSource, arrTasks, ref sMerge, ref sMessage, ref iCode);
                }
                Assert.Equal(me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 2, iCode);
                Assert.Equal(i == 1, oBroker.ProcessByFile);
                sResults[i] = File.ReadAllText(sMerge);
                Assert.StartsWith((me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 2).ToString() + "\t", File.ReadAllLines(sLog)[me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 1]);
            }
            // two buffers by record, then one step per task line by file
            Assert.Equal(4, iCompleted);
            Assert.Equal(sResults[1], sResults[0]);
            Assert.Equal(me_taskbroker.TaskManager.RECORDS_TO_BUFFER + 2, CountOf(sResults[0], "=245  00$a"));
        }

        private static int CountOf(string sText, string sFind)
        {
            int n = 0;
            for (int i = sText.IndexOf(sFind); i > -1; i = sText.IndexOf(sFind, i + 1))
                n++;
            return n;
        }
    }
}
