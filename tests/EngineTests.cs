/*
 * Checks that the engine's MARC-8 and UTF-8 conversions turn a MARC-8 combining acute followed by
 * its letter into one precomposed character, and turn that character back into the same pair.
 */
using System;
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
        public void CombiningDiacriticGoesMarc8ToUtf8AndBack()
        {
            mengine60.mengine60 objEngine = new mengine60.mengine60();
            Assert.Equal("Caf\u00E9", objEngine.ConvertMARC8String("Caf\u00E2e"));
            Assert.Equal("Caf\u00E2e", objEngine.ConvertUTF8String("Caf\u00E9"));
            // Under FormD the UTF-8 input is handled in decomposed form, so a plain e followed by
            // a combining acute still converts back to the same MARC-8 pair.
            objEngine.UTFNormalization = NormalizationForm.FormD;
            Assert.Equal("Caf\u00E2e", objEngine.ConvertUTF8String("Cafe\u0301"));
        }
    }
}
