/*
 * Splits a forename string into a first forename and the remaining names as a space-joined middle
 * name. A two- or three-letter input with no vowels, where Y counts as a vowel, is spaced out as
 * initials first, and dots take precedence over spaces as separators.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public static class ForenameParser
    {
        private static readonly char[] Vowels = "aeiouyAEIOUY".ToCharArray();

        public static void ParseForename(string input, out string forename, out string middleName)
        {
            // Set our defaults
            forename = "";
            middleName = "";

            // Fix anyone whose first name is actually their initials
            input = FixInitials(input);

            // Dots win over spaces: "Anne.Marie Jo" gives forename "Anne" and middle name "Marie
            // Jo".
            if (input.IndexOf('.') != -1)
            {
                var forenames = input.Split('.');
                forename = forenames[0];
                for (var i = 1; i < forenames.Length; ++i)
                {
                    if (middleName.Length > 0)
                        middleName += " ";

                    middleName += forenames[i];
                }
            }
            else if (input.IndexOf(' ') != -1)
            {
                // "John Paul Roy" gives forename "John" and middle name "Paul Roy".
                var forenames = input.Split(' ');
                forename = forenames[0];
                for (var i = 1; i < forenames.Length; ++i)
                {
                    if (middleName.Length > 0)
                        middleName += " ";

                    middleName += forenames[i];
                }
            }
            else
                forename = input;
        }

        /// <summary>
        /// "JR" becomes "J R" and is then split on the space, while "Ann" (has a vowel) and "JRKT"
        /// (four letters) pass through unchanged.
        /// </summary>
        private static string FixInitials(string initials)
        {
            //if it's 2 or 3 letter string with no vowels, it's initials.
            if (initials.Length < 2 || initials.Length > 3 || initials.Any(x => Vowels.Contains(x)))
            {
                return initials;
            }

            //separate out initials with spaces
            return string.Join("", initials.Select(ch => ch + " ")).Trim();
        }
    }
}
