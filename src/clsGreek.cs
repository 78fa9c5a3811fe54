using System;

namespace Mac_MarcEdit
{
    public class clsGreek
    {
        public string Greek2Transliterated(string sText)
        {
            throw new NotImplementedException();
        }

        public string Transliterated2Greek(string sText)
        {
            throw new NotImplementedException();
        }
    }
}
