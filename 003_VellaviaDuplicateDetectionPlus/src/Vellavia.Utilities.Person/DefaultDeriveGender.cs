/*
 * Maps a name's title, after NormalizeString, to a gender: MR gives male, MRS, MISS and MS give
 * female, and any other title, including an empty one, gives unknown.
 */
using System.Runtime.InteropServices;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.Person.Model;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public class DefaultDeriveGender : IDeriveGender
    {
        public PossibleGender DeriveGender(IName name)
        {
            switch (name.Title.NormalizeString())
            {
                case "MR":
                    return PossibleGender.Male;
                case "MRS":
                case "MISS":
                case "MS":
                    return PossibleGender.Female;
                default:
                    return PossibleGender.Unknown;
            }
        }
    }
}
