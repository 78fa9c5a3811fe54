using System;

namespace Mac_MarcEdit
{
    public class clsUkrainian
    {
        public string Ukrainian2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Ukrainian(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
