using System;
using System.IO;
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

        public static string NewHome()
        {
            Home = Path.Combine(Path.GetTempPath(), "mtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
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
    }
}
