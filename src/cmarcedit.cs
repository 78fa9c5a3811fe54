/*
 * Parses the -s and -d switches, checks that the source exists and a destination is given, then
 * hands both paths to a MARC engine from helpers. The source is tested as binary MARC first and as
 * mnemonic text second. The engine's error number decides whether a count or an error is printed.
 */
using System;
using System.IO;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The command-line mode: -s SOURCE -d DESTINATION breaks binary MARC into mnemonic text or
    /// makes binary MARC from mnemonic text, as the source's kind decides.
    /// </summary>
    public static class cmarcedit
    {
        public static void Main(string[] args)
        {
            string sSource = "";
            string sDest = "";
            bool bHelp = false;
            for (int i = 0; i < args.Length; i++)
            {
                // Switches are matched case-insensitively and unknown ones are ignored. A switch
                // at the end with no value after it leaves its path empty.
                switch (args[i].ToLower())
                {
                    case "-s":
                        sSource = i + 1 < args.Length ? args[++i] : "";
                        break;
                    case "-d":
                        sDest = i + 1 < args.Length ? args[++i] : "";
                        break;
                    case "-h":
                    case "-help":
                        bHelp = true;
                        break;
                }
            }

            // If neither path is given, or a help switch is present, only the switch list is
            // printed.
            if (bHelp || (sSource.Length == 0 && sDest.Length == 0))
            {
                Console.WriteLine("Switches:");
                Console.WriteLine("  -s SOURCE       binary MARC (.mrc) or mnemonic text (.mrk) to convert");
                Console.WriteLine("  -d DESTINATION  the file to write: mnemonic text from MARC, MARC from mnemonic text");
                Console.WriteLine("  -h, -help       print these switches");
                Console.WriteLine("  -console        run in this command-line mode");
                return;
            }
            if (sSource.Length == 0 || !File.Exists(sSource))
            {
                Console.WriteLine("Error: source file cannot be found: " + sSource);
                return;
            }
            if (sDest.Length == 0)
            {
                Console.WriteLine("Error: destination file cannot be left blank.");
                return;
            }

            helpers h = new helpers();
            mengine60.mengine60 objEngine = h.CreateMARCEngine();
            int lError = 0;
            int lCount = 0;
            if (h.IsMARC(sSource))
            {
                // The paths are passed by reference because that is how the engine's methods take
                // them.
                lCount = objEngine.ReadMarc(ref sSource, ref sDest, out lError);
                // As in MARC Tools, a record whose directory does not match is read again loosely.
                if (lError == -5000)
                {
                    // Loose mode is set only after error -5000, and the whole file is then read
                    // again with it.
                    objEngine.READMARC_UNSAFE = true;
                    lCount = objEngine.ReadMarc(ref sSource, ref sDest, out lError);
                }
            }
            else if (h.IsMnemonicFile(sSource))
            {
                lCount = objEngine.ReadMnemonic(ref sSource, ref sDest, out lError);
            }
            else
            {
                Console.WriteLine("Error: source is neither binary MARC nor mnemonic text: " + sSource);
                return;
            }

            // Any negative error number counts as failure, and then no record count is printed.
            if (lError < 0)
            {
                Console.WriteLine("Error number: " + lError.ToString());
            }
            else
            {
                Console.WriteLine(lCount.ToString() + " records processed.");
            }
        }
    }
}
