using System;

namespace Mac_MarcEdit
{
    public class clsBulgarian
    {
        public string Bulgarian2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Bulgarian(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
