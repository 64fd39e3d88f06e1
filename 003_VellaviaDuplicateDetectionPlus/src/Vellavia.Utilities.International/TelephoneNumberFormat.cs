using System.Runtime.InteropServices;

namespace Vellavia.Utilities.International
{
    /// <summary>The format a phone number field is written back in (the option set value of its configuration).</summary>
    [ComVisible(true)]
    public enum TelephoneNumberFormat
    {
        None = 0,
        Local = 1,
        National = 2,
        International = 3
    }
}
