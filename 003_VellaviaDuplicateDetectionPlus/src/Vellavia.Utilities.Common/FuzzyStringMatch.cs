using System;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public static class FuzzyStringMatch
    {
        /// <summary>
        /// Whether two strings are the same but for a few misspelt characters.
        /// </summary>
        /// <param name="maxDistanceBreakPoint">Strings shorter than this may differ by <paramref name="maxDistanceShort"/> edits, longer ones by <paramref name="maxDistanceLong"/>.</param>
        /// <param name="halfVowelDistance">A vowel written for another vowel counts half an edit.</param>
        /// <param name="minStemMatch">The number of leading characters that must match exactly.</param>
        /// <param name="isMisspelling">Whether the strings matched only with edits.</param>
        /// <param name="distance">The number of edits (rounded up).</param>
        public static bool FuzzyMatch(string input, string candidate, int maxDistanceBreakPoint, int maxDistanceShort, int maxDistanceLong,
            bool halfVowelDistance, int minStemMatch, out bool isMisspelling, out int distance)
        {
            isMisspelling = false;
            distance = 0;

            // Both sides are trimmed and upper-cased first, so "abc." and "ABC" match exactly and
            // are not reported as misspelt.
            input = input.NormalizeString();
            candidate = candidate.NormalizeString();

            if (input == candidate)
            {
                return true;
            }

            // The stem test rejects different prefixes before the matrix is built.
            if (!input.StemMatch(candidate, minStemMatch))
            {
                return false;
            }

            // Distances are counted in half edits.
            var d = new int[input.Length + 1, candidate.Length + 1];
            for (var i = 0; i <= input.Length; i++)
            {
                d[i, 0] = i * 2;
            }

            for (var j = 0; j <= candidate.Length; j++)
            {
                d[0, j] = j * 2;
            }

            for (var i = 1; i <= input.Length; i++)
            {
                for (var j = 1; j <= candidate.Length; j++)
                {
                    var a = input[i - 1];
                    var b = candidate[j - 1];
                    // A substitution costs two half edits, or one when both characters are vowels
                    // and halfVowelDistance is set. Inserts and deletes always cost two.
                    var cost = a == b ? 0 : (halfVowelDistance && a.IsVowel() && b.IsVowel() ? 1 : 2);
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 2, d[i, j - 1] + 2), d[i - 1, j - 1] + cost);
                }
            }

            // Rounded up: three half edits report a distance of 2.
            distance = (d[input.Length, candidate.Length] + 1) / 2;
            // The limit follows the shorter string. With a break point of 5, "CAT" against "CATS"
            // uses maxDistanceShort.
            var maxDistance = Math.Min(input.Length, candidate.Length) < maxDistanceBreakPoint ? maxDistanceShort : maxDistanceLong;

            // The test counts half edits. With a limit of 1, two vowel swaps (2) pass, while a
            // vowel swap plus a deletion (3) fails.
            if (d[input.Length, candidate.Length] > maxDistance * 2)
            {
                return false;
            }

            isMisspelling = true;
            return true;
        }
    }
}
