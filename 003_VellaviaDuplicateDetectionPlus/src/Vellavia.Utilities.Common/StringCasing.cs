/*
 * Lists upper, lower and proper case as choices of casing.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public enum StringCasing
    {
        UpperCase,
        LowerCase,
        ProperCase
    }
}
