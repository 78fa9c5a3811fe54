using System;

namespace Mac_MarcEdit
{
    public class clsArabic
    {
        public string Arabic2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Arabic(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
