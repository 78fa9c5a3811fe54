using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the program from its start in this process, with HOME in a scratch folder and the
    /// stand-in's commands on standard input; returns what it printed.
    /// </summary>
    public static class Harness
    {
        public static string Home;
        private static readonly string sSystemTemp = Path.GetTempPath();

        // HOME and the temp folder (TMPDIR) in fresh folders of this test's own.
        public static string NewHome()
        {
            Home = Path.Combine(sSystemTemp, "mtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home + "tmp");
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("TMPDIR", Home + "tmp");
            return Home;
        }

        public static string Run(string sCommands, params string[] args)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(sCommands));
                Console.SetOut(output);
                typeof(Mac_MarcEdit.AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        public static string Settings(string sSection, string sKey)
        {
            string sValue = "";
            Mac_MarcEdit.cxmlini.GetSettings(Path.Combine(Home, "marcedit35", "configs", "config.xml"), sSection, sKey, "(none)", ref sValue);
            return sValue;
        }

        // Writes ISO 2709 records (leader/09 blank) to a file in Home; a record is its fields, one
        // a line, each tag + data, one char a byte.
        public static string MarcFile(string sName, params string[] records)
        {
            MemoryStream ms = new MemoryStream();
            foreach (string sRecord in records)
            {
                string sDir = "";
                string sData = "";
                foreach (string sField in sRecord.Split('\n'))
                {
                    sDir += sField.Substring(0, 3) + (sField.Length - 2).ToString("0000") + sData.Length.ToString("00000");
                    sData += sField.Substring(3) + "\u001E";
                }
                int iBase = 25 + sDir.Length;
                string s = (iBase + sData.Length + 1).ToString("00000") + "nam  22" + iBase.ToString("00000") + " a 4500" + sDir + "\u001E" + sData + "\u001D";
                byte[] b = Encoding.Latin1.GetBytes(s);
                ms.Write(b, 0, b.Length);
            }
            string sPath = Path.Combine(Home, sName);
            File.WriteAllBytes(sPath, ms.ToArray());
            return sPath;
        }

        public const string Wizard = "click cmdNext\nclick cmdFinished\n";

        // A fresh HOME after a first start that went through the wizard.
        public static string Started()
        {
            NewHome();
            Run(Wizard + "quit\n");
            return Home;
        }

        // Writes sText (unless null) to Home/sName, opens that file in the editor from the main
        // window, then runs the commands.
        public static string Edit(string sName, string sText, string sCommands)
        {
            string sFile = Path.Combine(Home, sName);
            if (sText != null)
                File.WriteAllText(sFile, sText);
            return Run("click MarcEditorButton\nfile " + sFile + "\nclick mnuFileOpen\n" + sCommands + "quit\n");
        }

        // The editor's text at each show of an editor window.
        public static List<string> Texts(string sOut)
        {
            List<string> lTexts = new List<string>();
            string[] arrParts = sOut.Split("window: frmMarcEditor ");
            for (int i = 1; i < arrParts.Length; i++)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string sLine in arrParts[i].Split("\nwindow: ")[0].Split('\n'))
                {
                    if (sLine.StartsWith("  | "))
                        sb.Append(sLine.Substring(4)).Append('\n');
                }
                lTexts.Add(sb.ToString().TrimEnd('\n'));
            }
            return lTexts;
        }

        static Harness()
        {
            // Each start's update and plug-in checks block pool threads while their address
            // lookups wait for pool work, and editors leave timers that wait for the main thread:
            // the pool gets room for these and a later job's work from the start.
            ThreadPool.SetMinThreads(256, 256);
            // The program reads its bundle version from the entry assembly, as when it runs alone.
            System.Reflection.Assembly.SetEntryAssembly(typeof(Mac_MarcEdit.AppDelegate).Assembly);
        }
    }
}
