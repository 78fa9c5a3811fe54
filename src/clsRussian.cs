using System;

namespace Mac_MarcEdit
{
    public class clsRussian
    {
        public string Russian2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Russian(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
