using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The command-line mode.
    /// </summary>
    public static class cmarcedit
    {
        public static void Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
