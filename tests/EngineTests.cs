using System;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        // MARC-8: acute (E2) before e, umlaut (E8) before u; a literal $ and blank indicators.
        internal static readonly string[] Records = new string[]
        {
            "001ocm1\n008900101s1990    xxu           000 0 eng d\n24510\u001FaCaf\u00E2e society /\u001Fcby A. Writer.\n650 0\u001FaPrices $5.",
            "001ocm2\n1001 \u001FaM\u00E8uller, Hans.\n24500\u001FaSecond record.",
            "001ocm3\n24504\u001FaThe third."
        };

        [Fact]
        public void MarcBreakerThenMarcMakerGivesBackTheSameBytes()
        {
            Harness.NewHome();
            string sSource = Harness.MarcFile("in.mrc", Records);
            string sMrk = Path.Combine(Harness.Home, "out.mrk");
            string sBack = Path.Combine(Harness.Home, "back.mrc");
            mengine60.mengine60 objEngine = new mengine60.mengine60();

            Assert.Equal(3, objEngine.ReadMarc(ref sSource, ref sMrk, out int lError));
            Assert.Equal(0, lError);
            string sText = File.ReadAllText(sMrk);
            Assert.Contains("=245  10$aCaf{acute}e society /$cby A. Writer.", sText);
            Assert.Contains("=650  \\0$aPrices {dollar}5.", sText);
            Assert.Equal(3, objEngine.ReadMnemonic(ref sMrk, ref sBack, out lError));
            Assert.Equal(File.ReadAllBytes(sSource), File.ReadAllBytes(sBack));
        }

        [Fact]
        public void CombiningDiacriticGoesMarc8ToUtf8AndBack()
        {
            mengine60.mengine60 objEngine = new mengine60.mengine60();
            Assert.Equal("Caf\u00E9", objEngine.ConvertMARC8String("Caf\u00E2e"));
            Assert.Equal("Caf\u00E2e", objEngine.ConvertUTF8String("Caf\u00E9"));
            objEngine.UTFNormalization = NormalizationForm.FormD;
            Assert.Equal("Cafe\u0301", objEngine.ConvertMARC8String("Caf\u00E2e"));
            Assert.Equal("Caf\u00E2e", objEngine.ConvertUTF8String("Cafe\u0301"));
        }

        [Fact]
        public void MarcToMarcXmlToMarcKeepsEveryField()
        {
            Harness.NewHome();
            string sSource = Harness.MarcFile("in.mrc", Records);
            string sXml = Path.Combine(Harness.Home, "out.xml");
            string sBack = Path.Combine(Harness.Home, "back.mrc");
            mengine60.mengine60 objEngine = new mengine60.mengine60();

            Assert.Equal(3, objEngine.ReadMARCXML(ref sSource, ref sXml, true, out int lError));
            Assert.Contains("<marc:subfield code=\"a\">M\u00FCller, Hans.</marc:subfield>", File.ReadAllText(sXml));
            objEngine.ReadMARCXMLtoMARC(ref sXml, ref sBack, out lError, 3);
            Assert.Equal(0, lError);
            Assert.Equal(File.ReadAllBytes(sSource), File.ReadAllBytes(sBack));
        }

        [Fact]
        public void TruncatedRecordAndNonMarcTextGiveTheirErrorCodes()
        {
            Harness.NewHome();
            string sGood = Harness.MarcFile("good.mrc", Records);
            byte[] b = File.ReadAllBytes(sGood);
            string sSource = Path.Combine(Harness.Home, "cut.mrc");
            File.WriteAllBytes(sSource, b.AsSpan(0, b.Length - 20).ToArray());
            string sDest = Path.Combine(Harness.Home, "out.mrk");
            string sMissing = Path.Combine(Harness.Home, "none.mrc");
            mengine60.mengine60 objEngine = new mengine60.mengine60();

            Assert.Equal(0, objEngine.ReadMarc(ref sSource, ref sDest, out int lError));
            Assert.Equal(-5000, lError);
            objEngine.READMARC_UNSAFE = true;
            Assert.Equal(3, objEngine.ReadMarc(ref sSource, ref sDest, out lError));
            Assert.True(objEngine.UsedErrorHander);
            objEngine.ReadMarc(ref sMissing, ref sDest, out lError);
            Assert.Equal(-4, lError);
            File.WriteAllText(sSource, "=LDR  not a MARC record\n");
            objEngine.ReadMarc(ref sSource, ref sDest, out lError);
            Assert.Equal(-11, lError);
        }
    }
}
