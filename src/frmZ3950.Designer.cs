#pragma warning disable 1591

using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmZ3950")]
    public partial class frmZ3950
    {
    }
}
#pragma warning restore 1591
