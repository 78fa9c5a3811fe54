using System;

namespace Mac_MarcEdit
{
    public class clsBelorussian
    {
        public string Belorussian2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Belorussian(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
