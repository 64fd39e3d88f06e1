/*
 * Builds a four-character Soundex-style key: the first character of the uppercased word, kept as
 * is, then up to three digit codes, padded with '0'. Transform maps each letter to a digit, vowels
 * and Y to 'A', H and W to 'S', and anything else to a space.
 */
using System;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public static class Soundex
    {
        /*
         * Based on the classic Soundex algorithm http://en.wikipedia.org/wiki/Soundex
         */
        public static string ToSoundexCode(this string word)
        {
            if (word == null) throw new ArgumentNullException("word");

            word = word.ToUpper();
            var result = new char[4];
            for (var i = 0; i < 4; i++) result[i] = '0';
            if (word.Length > 0)
            {
                result[0] = word[0];
                var last = Transform(word[0]);
                for (int j = 1, k = 1; k < word.Length && j < 4; k++)
                {
                    var found = Transform(word[k]);
                    // A vowel resets last, so equal codes on either side of a vowel are both kept.
                    // H, W and other characters are skipped without resetting last. "ROBERT" gives
                    // R163 and "LEE" gives L000.
                    if (found == 'A')
                        last = found;
                    else if (!found.Equals(last) && found != 'S' && found != ' ')
                        result[j++] = last = found;
                }
            }

            return new string(result);
        }

        private static char Transform(char ch)
        {
            switch (ch)
            {
                case 'A': case 'E': case 'I': case 'O': case 'U': case 'Y': return 'A';
                case 'H': case 'W': return 'S';
                case 'B': case 'F': case 'P': case 'V': return '1';
                case 'C': case 'G': case 'J': case 'K': case 'Q': case 'S': case 'X': case 'Z': return '2';
                case 'D': case 'T': return '3';
                case 'L': return '4';
                case 'M': case 'N': return '5';
                case 'R': return '6';
                default: return ' ';
            }
        }
    }
}
