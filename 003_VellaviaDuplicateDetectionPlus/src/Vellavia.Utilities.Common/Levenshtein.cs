/*
 * Computes the edit distance with a table where d[i,j] counts the inserts, deletes and
 * substitutions that turn the first i characters of a into the first j of b. It then walks back
 * from the last cell to write one instruction per step. Null strings count as empty. Characters
 * are compared as one-character strings through the comparer, so a case-insensitive comparer
 * ignores case.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public static class Levenshtein
    {
        /// <summary>
        /// The edit distance between two strings, characters being compared with the comparer, and the edits that make it.
        /// </summary>
        public static int Compare(string a, string b, IEqualityComparer<string> comparer, out StringInstructions instructions)
        {
            a = a ?? "";
            b = b ?? "";
            var d = new int[a.Length + 1, b.Length + 1];

            for (var i = 0; i <= a.Length; i++)
            {
                d[i, 0] = i;
            }

            for (var j = 0; j <= b.Length; j++)
            {
                d[0, j] = j;
            }

            for (var i = 1; i <= a.Length; i++)
            {
                for (var j = 1; j <= b.Length; j++)
                {
                    var cost = comparer.Equals(a[i - 1].ToString(), b[j - 1].ToString()) ? 0 : 1;
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                }
            }

            // Walk back from the end to recover the edits.
            var steps = new StringBuilder();
            int x = a.Length, y = b.Length;
            while (x > 0 || y > 0)
            {
                // Ties prefer the diagonal, then a deletion, else an insertion; for "cat" and
                // "cut" the walk gives "=~=" and the distance 1.
                if (x > 0 && y > 0 && d[x, y] == d[x - 1, y - 1] + (comparer.Equals(a[x - 1].ToString(), b[y - 1].ToString()) ? 0 : 1))
                {
                    steps.Insert(0, d[x, y] == d[x - 1, y - 1] ? '=' : '~');
                    x--;
                    y--;
                }
                else if (x > 0 && d[x, y] == d[x - 1, y] + 1)
                {
                    steps.Insert(0, '-');
                    x--;
                }
                else
                {
                    steps.Insert(0, '+');
                    y--;
                }
            }

            instructions = new StringInstructions(steps.ToString());
            // Two empty strings give 0 and no instructions; "ab" against "" gives 2 and "--".
            return d[a.Length, b.Length];
        }
    }
}
