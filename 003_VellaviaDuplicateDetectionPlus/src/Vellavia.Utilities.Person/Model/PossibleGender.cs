/*
 * Three COM-visible values; Unknown is 0, so it is the enum's default value.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person.Model
{
    [ComVisible(true)]
    public enum PossibleGender
    {
        Unknown,
        Male,
        Female
    }
}
