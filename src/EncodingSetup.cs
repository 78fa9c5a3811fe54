using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The program reads and writes Windows code pages (1252 and the one the settings name); on
    /// .NET they come from the code-pages provider, registered when the program loads.
    /// </summary>
    static class EncodingSetup
    {
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
