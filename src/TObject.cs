using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// A table row of up to ten text columns.
    /// </summary>
    public class TObject
    {
        public string[] Columns;

        public TObject(string c0, string c1, string c2, string c3, string c4, string c5, string c6, string c7, string c8, string c9)
        {
            Columns = new string[] { c0, c1, c2, c3, c4, c5, c6, c7, c8, c9 };
        }
    }
}
