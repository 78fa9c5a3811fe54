/*
 * Drives the MARC Tools window through scripted runs of the application and checks the files and
 * result text each function produces. Start gives a started home folder holding in.mrc, built from
 * the engine tests' three records. Tools builds a script that opens the window, fills the source
 * and save paths, picks a function, executes it and shows the window before quitting. Each test
 * then compares the output on disk with the source, or looks for expected mnemonic, XML or Dublin
 * Core text. The last tests check the refusals for bad input and the command-line path.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class MarcToolsTests
    {
        /// <summary>
        /// Harness.Started must come first so the home folder exists before MarcFile writes in.mrc
        /// into it; the path of that file is returned.
        /// </summary>
        private static string Start()
        {
            Harness.Started();
            return Harness.MarcFile("in.mrc", EngineTests.Records);
        }

        /// <summary>
        /// The script is plain newline-separated text, so a function name that holds a newline adds
        /// commands after the pick and before execute, as the tests do to set an encoding or tick a
        /// checkbox. sMore runs after show, so anything it prints comes after the results field.
        /// </summary>
        private static string Tools(string sFunction, string sSource, string sSave, string sMore = "")
        {
            return Harness.Run("click MarcToolsButton\nset txtSource " + sSource + "\nset txtSave " + sSave + "\npick cmbFunctionList " + sFunction + "\nclick cmdExecute\nshow\n" + sMore + "quit\n");
        }

        [Fact]
        public void MarcBreakerAndMarcMakerRunThroughTheWindowAndEditRecordsOpensTheEditor()
        {
            string sSource = Start();
            string sMrk = Path.Combine(Harness.Home, "out.mrk");
            string sBack = Path.Combine(Harness.Home, "back.mrc");

            // Breaks the binary file into mnemonic text, then opens the editor from the window. In
            // the text, MARC-8 characters come out as braced names such as {umlaut} and {dollar},
            // and blank indicators as backslashes.
            string sOut = Tools("MarcBreaker", sSource, sMrk, "click cmdEditRecords\nwindows\n");
            Assert.Contains("txtResults (NSTextField): \"3 processed in", sOut);
            Assert.Contains("=100  1\\$aM{umlaut}uller, Hans.", File.ReadAllText(sMrk));
            Assert.Contains("=650  \\0$aPrices {dollar}5.", File.ReadAllText(sMrk));
            Assert.Contains("frmMarcEditorController", sOut);

            // Making the mnemonic file back into MARC must give byte-identical output, so breaking
            // and making together lose nothing.
            sOut = Tools("MarcMaker", sMrk, sBack);
            Assert.Contains("txtResults (NSTextField): \"3 processed in", sOut);
            Assert.Equal(File.ReadAllBytes(sSource), File.ReadAllBytes(sBack));
            // an encoding typed without a label in parentheses
            Assert.Contains("\"3 processed in", Tools("MarcBreaker\nset cmb_file_encoding utf-8", sSource, sMrk));
        }

        [Fact]
        public void BreakerReadsATruncatedFileLooselyAndWarnsAndReportsAFileThatIsNotMarc()
        {
            // Dropping the last 20 bytes leaves the final record incomplete; the breaker must
            // still report three records and mention its loose breaking algorithm.
            byte[] b = File.ReadAllBytes(Start());
            string sCut = Path.Combine(Harness.Home, "cut.mrc");
            File.WriteAllBytes(sCut, b.AsSpan(0, b.Length - 20).ToArray());
            string sText = Path.Combine(Harness.Home, "text.mrc");
            // A file in mnemonic text form is not binary MARC, so breaking it must fail with error
            // -11 in the results field.
            File.WriteAllText(sText, "=LDR  not a MARC record\n");

            string sOut = Tools("MarcBreaker", sCut, Path.Combine(Harness.Home, "cut.mrk"));
            Assert.Contains("\"3 processed in", sOut);
            Assert.Contains("loose breaking algorithm", sOut);
            Assert.Contains("txtResults (NSTextField): \"Error Number: -11  Invalid File format.\"", Tools("MarcBreaker", sText, sCut + ".mrk"));
        }

        [Fact]
        public void MarcToMarcXmlAndBackKeepsEveryFieldAndAStylesheetRunsFromTheFunctionList()
        {
            string sSource = Start();
            string sXml = Path.Combine(Harness.Home, "out.xml");
            string sBack = Path.Combine(Harness.Home, "back.mrc");
            string sDest = Path.Combine(Harness.Home, "dc.xml");

            // The conversion runs twice, the second time with the encoding set to utf-8, and both
            // runs must report three records; the XML must hold the umlaut as a real ü character.
            Assert.Contains("\"3 processed in", Tools("MARC=>MARCXML", sSource, sXml));
            Assert.Contains("\"3 processed in", Tools("MARC=>MARCXML\nset cmb_file_encoding utf-8", sSource, sXml));
            Assert.Contains("<marc:subfield code=\"a\">M\u00FCller, Hans.</marc:subfield>", File.ReadAllText(sXml));
            // MARC-8 out, as the source was
            Tools("MARCXML=>MARC\ncheck ckMARC8 on", sXml, sBack);
            // Comparing whole files shows that every field and indicator survived the trip through
            // XML.
            Assert.Equal(File.ReadAllBytes(sSource), File.ReadAllBytes(sBack));

            // The Dublin Core function reports no record count, so only its completion text and
            // two elements of the output are checked.
            Assert.Contains("Records have been processed in", Tools("MARC=>Dublin Core", sSource, sDest));
            string sDc = File.ReadAllText(sDest);
            Assert.Contains("<dc:creator>M", sDc);
            Assert.Contains("society /</dc:title>", sDc);
        }

        [Fact]
        public void AFourColumnFunctionAfterAMarc8OneWritesUtf8()
        {
            string sHome = Harness.Started();
            string sRdf = Path.Combine(sHome, "w.rdf"), sOut = Path.Combine(sHome, "w.mrc");
            File.WriteAllText(sRdf, "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\">"
                + "<bf:Work><bf:title><bf:Title><bf:mainTitle>Caf\u00E9</bf:mainTitle></bf:Title></bf:title></bf:Work></rdf:RDF>");
            // Appends two entries to the user's function list, both naming the same stylesheet: a
            // seven-column A entry followed by a four-column B entry. Only B is run.
            File.AppendAllText(new Mac_MarcEdit.helpers().ConfigPath() + "function_list.dat", "A MARC-8\t{XSLT}/bibframe2marc.xsl\t2\t0\tyes\tno\t0\nB UTF-8\t{XSLT}/bibframe2marc.xsl\t2\t0\n");
            Tools("B UTF-8", sRdf, sOut);

            // é must sit as a single character right after the subfield delimiter and before the
            // field terminator, which shows the output was written as UTF-8.
            Assert.Contains("\u001faCaf\u00E9\u001e", File.ReadAllText(sOut));
        }

        [Fact]
        public void FunctionListIsReadAsUtf8()
        {
            // The added entry holds an accented letter; seeing it unchanged in the shown window
            // proves the list file is decoded as UTF-8.
            File.AppendAllText(Path.Combine(Harness.Started(), "marcedit35", "configs", "function_list.dat"), "Livres catalogu\u00E9s\t{XSLT}/MARC21slim2OAIDC.xsl\t0\t2\tno\tno\t0\n");

            Assert.Contains("Livres catalogu\u00E9s", Harness.Run("click MarcToolsButton\nshow\nquit\n"));
        }

        [Fact]
        public void BlankOrMissingSourceBlankSaveAndSameFileAreRefused()
        {
            string sSource = Start();
            // One script presses execute four times: with nothing filled in, with a source that
            // does not exist, with a real source but no save path, and with the save path equal to
            // the source. Each attempt must raise its own alert.
            string sOut = Harness.Run("click MarcToolsButton\nclick cmdExecute\nset txtSource " + sSource + ".none\nclick cmdExecute\nset txtSource " + sSource
                + "\nclick cmdExecute\nset txtSave " + sSource + "\nclick cmdExecute\nquit\n");

            Assert.Contains("alert: : Source file cannot be left blank.", sOut);
            Assert.Contains("alert: : Source file cannot be found.", sOut);
            Assert.Contains("alert: : Save file cannot be left blank.", sOut);
            Assert.Contains("alert: : Source file and save file cannot point to the same file.", sOut);
            // GetFiles lists files only, and in.mrc must be the only one, so none of the refused
            // runs wrote anything.
            Assert.Single(Directory.GetFiles(Harness.Home));
        }

        [Fact]
        public void CommandLineBreaksAFileAndRefusesAMissingOne()
        {
            string sSource = Start();
            string sDest = Path.Combine(Harness.Home, "cl.mrk");

            // An empty script with -s and -d arguments runs the break from the command line
            // without the window. In the output the acute accent is written as {acute} before the
            // letter it marks.
            Assert.Contains("3 records processed.", Harness.Run("", "-s", sSource, "-d", sDest));
            Assert.Contains("=245  10$aCaf{acute}e society /", File.ReadAllText(sDest));
            // A missing source must report the error and must not create the destination file.
            Assert.Contains("Error: source file cannot be found", Harness.Run("", "-s", sSource + ".none", "-d", sDest + "2"));
            Assert.False(File.Exists(sDest + "2"));
        }
    }
}
