using System;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.International
{
    /// <summary>How a telephone number is written: one of Local, National or International, and the optional flags.</summary>
    [Flags]
    [ComVisible(true)]
    public enum TelNoFormatOptions
    {
        None = 0,
        Local = 0x1,
        National = 0x2,
        International = 0x4,
        UseNationalFormatting = 0x8,
        ExcludeExtension = 0x10
    }
}
