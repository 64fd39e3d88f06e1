/*
 * Supplies string extension helpers that clean, tokenize and compare text, mostly to build
 * normalized keys and fuzzy matches between names and phrases. Several lean on each other:
 * WordMatch and StemMatch normalize through NormalizeString, RemoveWord searches with FastIndexOf,
 * CombineInitials tests word edges with IsWordBreak, ApplyCase delegates to ToProper, and Find
 * sizes its match with FindMatchLength and CompareSubstring. The only shared state is two compiled
 * regexes and a cache that ExtractNumbers reads and fills under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Vellavia.Utilities.Common.Collections;

namespace Vellavia.Utilities.Common
    {
    [ComVisible(true)]
    public static class StringExtensions
        {
        #region Private variables
        private static readonly Regex WordRegex;
        private static readonly Regex SpacesRegex;
        private static readonly MruDictionary<string, int[]> NumbersCache;
        #endregion

        #region Constructors
        static StringExtensions()
            {
            WordRegex = new Regex(@"\b[\p{L}][\p{L}0-9']+\b", RegexOptions.Compiled);

            SpacesRegex = new Regex(@"\s+", RegexOptions.Compiled);

            NumbersCache = new MruDictionary<string, int[]>();
            }
        #endregion

        #region Public methods        

        public static string[] GetWords(this string value)
            {
            return WordRegex.Matches(value).OfType<Match>().Select(m => m.Value).ToArray();
            }

        public static string NormalizeString(this string value)
            {
            // Only leading and trailing spaces, tabs, dots and colons are removed; inner ones
            // stay. Invariant upper-casing lets callers compare the results without regard to
            // case.
            return value.Trim(new[] {' ', '\t', '.', ':'}).ToUpperInvariant();
            }

        /// <summary>
        /// Forces the result to exactly length characters: "abcdef" with 3 gives "abc", and "abc"
        /// with 5 gives "abc" plus two spaces.
        /// </summary>
        public static string GetPaddedSubstring(this string value, int length)
            {
            if (value.Length > length)
                value = value.Substring(0, length);
            else if (value.Length < length)
                value = value.PadRight(length, ' ');

            return value;
            }
        public static string SafeLeft(this string value, int length)
            {
            if (string.IsNullOrEmpty(value))
                return value;

            if (value.Length <= length)
                return value;

            return value.Substring(0, length);
            }

        /// <summary>
        /// True only when word has a boundary on both sides: the start or end of input, whitespace,
        /// or punctuation. This IndexOf overload is culture-sensitive. For "cat" in "concat, cat.",
        /// the hit at 3 follows 'n' and is rejected, the search resumes at 6, and the hit at 8 sits
        /// between a space and '.', so the result is true.
        /// </summary>
        public static bool ContainsWord(this string input, string word)
            {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(word))
                return false;

            var index = 0;

            while (true)
                {
                index = input.IndexOf(word, index);

                if (index == -1)
                    break;

                if (index == 0 || char.IsWhiteSpace(input[index - 1]) || char.IsPunctuation(input[index - 1]))
                    {
                    if (index + word.Length == input.Length || char.IsWhiteSpace(input[index + word.Length]) || char.IsPunctuation(input[index + word.Length]))
                        { 
                        return true;
                        }
                    }

                index = index + word.Length;
                }

            return false;
            }

        /// <summary>
        /// Removes each whole-word occurrence found by the ordinal FastIndexOf and joins the kept
        /// pieces with single spaces. Only input edges and char.IsSeparator characters mark a
        /// boundary, so tabs and punctuation do not. Removing "big" from "the big cat big" keeps
        /// "the" plus a space, then "cat" plus a space, and the final Trim gives "the cat".
        /// </summary>
        public static string RemoveWord(this string input, string word)
            {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(word))
                return input;

            var index = input.FastIndexOf(word);

            if (index == -1)
                return input;

            var sb = new StringBuilder();
            // Position just past the last removed occurrence, which is the separator after it or
            // input.Length. -1 means nothing has been removed yet, so the first piece is copied
            // from 0.
            var lastIndex = -1;

            while (index != -1)
                {
                if (index == 0 || char.IsSeparator(input[index - 1]))
                    {
                    var end = index + word.Length;
                    if (end == input.Length || char.IsSeparator(input[end]))
                        {
                        var lastNonSpaceIndex = lastIndex;

                        // Spaces directly before the occurrence are left out, so only the single
                        // space appended below separates the kept pieces.
                        for (var j = lastIndex + 1; j < index; j++)
                            {
                            if (input[j] != ' ')
                                lastNonSpaceIndex = j;
                            }

                        if (lastNonSpaceIndex > lastIndex)
                            {
                            sb.Append(input, lastIndex + 1, lastNonSpaceIndex - lastIndex);
                            }

                        sb.Append(' ');

                        lastIndex = end;
                        if (lastIndex < input.Length)
                            {
                            index = input.FastIndexOf(word, lastIndex);
                            }
                        else
                            {
                            index = -1;
                            }

                        continue;
                        }
                    }

                index = input.FastIndexOf(word, index + word.Length);
                }

            if (lastIndex == -1)
            {
                // We haven't found the word, return unchanged.
                return input;
            }

            if (lastIndex < input.Length)
            {
                sb.Append(input, lastIndex + 1, input.Length - lastIndex - 1);
            }

            return sb.ToString().Trim();
            }

        public static string RemoveSpaces(this string input)
            {
            var sb = new StringBuilder(input.Length);

            foreach (var ch in input)
                {
                if (!char.IsWhiteSpace(ch))
                    sb.Append(ch);
                }

            return sb.ToString();
            }

        public static string RemovePunctuation(this string input)
            {
            Predicate<char> predicate = char.IsPunctuation;

            return RemovePunctuation(input, predicate);
            }

        public static string RemovePunctuation(this string input, char[] punctuation)
            {
            var hashset = new HashSet<char>(punctuation);

            return RemovePunctuation(input, ch => hashset.Contains(ch));
            }

        /// <summary>
        /// Drops each punctuation character and copies the runs between them in blocks. A non-space
        /// character right after punctuation gets a space before it, unless nothing has been output
        /// yet. "a,b" and "a, b" both become "a b", because an existing space is kept instead of
        /// adding one, and ",a" becomes "a".
        /// </summary>
        private static string RemovePunctuation(this string input, Predicate<char> isPunctuation)
            {
            if (input == null)
                {
                throw new ArgumentNullException();
                }

            var sb = new StringBuilder(input.Length);
            var lastPunctIndex = -1;

            for (var i = 0; i < input.Length; i++)
            {
                var ch = input[i];

                if (isPunctuation(ch))
                {
                    if (lastPunctIndex + 1 < i)
                    {
                        sb.Append(input, lastPunctIndex + 1, i - lastPunctIndex - 1);
                    }

                    lastPunctIndex = i;
                }
                else if (ch != ' ' && sb.Length > 0 && lastPunctIndex == i - 1)
                {
                    sb.Append(' ');
                }
            }

            if (lastPunctIndex < input.Length - 1)
            {
                sb.Append(input, lastPunctIndex + 1, input.Length - lastPunctIndex - 1);
            }

            return sb.ToString();
            }

        /// <summary>
        /// Keeps char.IsDigit characters, plus whitespace when leaveSpaces is set: "No. 12 B" gives
        /// "12", or " 12 " with spaces kept.
        /// </summary>
        public static string LeaveNumbers(this string input, bool leaveSpaces = false)
            {
            var sb = new StringBuilder(input.Length);

            foreach (var ch in input)
                {
                if (char.IsDigit(ch) || (leaveSpaces && char.IsWhiteSpace(ch)))
                    sb.Append(ch);
                }

            return sb.ToString();
            }

        public static string LeaveAlphas(this string input, bool leaveSpaces)
            {
            var sb = new StringBuilder(input.Length);

            foreach (var ch in input)
                {
                if (char.IsLetter(ch) || (leaveSpaces && char.IsWhiteSpace(ch)))
                    sb.Append(ch);
                }

            return sb.ToString();
            }

        public static string LeaveAlphasAndNumbers(this string input, bool leaveSpaces)
            {
            var sb = new StringBuilder(input.Length);

            foreach (var ch in input)
                {
                if (char.IsLetter(ch) || char.IsDigit(ch) || (leaveSpaces && char.IsWhiteSpace(ch)))
                    sb.Append(ch);
                }

            return sb.ToString();
            }

        /// <summary>
        /// Keeps runs of ASCII letters and runs of digits, in order, joined with delimiter:
        /// "ab12-cd" gives "ab 12 cd". Trim runs after each join and strips only whitespace, so a
        /// non-space delimiter stays in front, as in "-ab-12" for "ab12" with "-".
        /// </summary>
        public static string SplitLettersFromDigits(this string input, string delimiter = " ")
            {
            return Regex.Matches(input, @"[a-zA-Z]+|\d+").Cast<Match>().Aggregate("", (orig, bit) => $"{orig}{delimiter}{bit}".Trim());
            }

        /// <summary>
        /// Splits on the space character only, so a leading space yields an empty first word. With
        /// splitDigits, "12abc" first becomes "12 abc" and the result is "12".
        /// </summary>
        public static string GetFirstWord(this string input, bool splitDigits = false)
            {
            if(splitDigits)
                {
                input = input.SplitLettersFromDigits();
                }

            return input.Split(' ').FirstOrDefault();
            }

        /// <summary>
        /// Lower-cases the input with culture, then capitalizes the first letter of each word.
        /// Digits and apostrophes keep a word going; any other character ends it. With name set, a
        /// word starting with M or O is watched for the Mc, Mac and O' prefixes so that the letter
        /// after them is capitalized again. Two letters between a number and a following separator
        /// are checked as an ordinal suffix.
        /// </summary>
        public static string ToProper(this string input, bool name = false, CultureInfo culture = null)
            {
            input = input.ToLower(culture);
            var sb = new StringBuilder(input.Length);

            var shouldCapitalize = true;
            var capitalizeFrom = -1;
            var mightBePlain = false;

            // Index in sb where the digits just before the current word began, or -1 when there
            // were none.
            var numberFrom = -1;

            foreach (var ch in input)
                {
                var isLetter = char.IsLetter(ch);

                if (shouldCapitalize)
                {
                    if (isLetter)
                    {
                        capitalizeFrom = sb.Length;
                        mightBePlain = name && ((ch == 'M' || ch == 'm') || (ch == 'O' || ch == 'o'));
                        sb.Append(new string(ch, 1).ToUpper(culture));
                        shouldCapitalize = false;
                    }
                    else if (ch >= '0' && ch <= '9')
                    {
                        if (numberFrom == -1)
                            {
                            numberFrom = sb.Length;
                            }
                        sb.Append(ch);
                    }
                    else
                    {
                        sb.Append(ch);
                        // Any other character between the number and the word cancels the ordinal
                        // check, so "21 st" becomes "21 St".
                        numberFrom = -1;
                    }
                }
                else
                    {
                    if (isLetter)
                    {
                        sb.Append(ch);
                        // The word so far is tested with In against "Mc" and "Mac". When that test
                        // holds, the next letter is treated as a new word start and capitalized.
                        if (mightBePlain && sb.ToString(capitalizeFrom, sb.Length - capitalizeFrom).In("Mc", "Mac"))
                        {
                            shouldCapitalize = true;
                        }
                        else if (mightBePlain && sb.Length > capitalizeFrom + 3)
                        {
                            mightBePlain = false;
                        }
                    }
                    else if ((ch >= '0' && ch <= '9') || ch == '\'')
                        {
                        sb.Append(ch);

                        if (mightBePlain && sb.ToString(capitalizeFrom, sb.Length - capitalizeFrom).In("O'"))
                        {
                            shouldCapitalize = true;
                        }
                        else if (mightBePlain && sb.Length > capitalizeFrom + 2)
                            {
                            mightBePlain = false;
                            }
                        else if (ch == '\'' && sb.Length == capitalizeFrom + 2 && sb[capitalizeFrom].In('D', 'L'))
                        {
                            // When an apostrophe follows a single letter and the In test of that
                            // letter against 'D' and 'L' holds, the letter is lower-cased again
                            // and the next letter is capitalized.
                            sb[capitalizeFrom] = sb[capitalizeFrom].ToString().ToLower()[0];
                            shouldCapitalize = true;
                        }
                        }
                    else
                    {
                        // For "21st street": "21" sets numberFrom to 0 and "St" starts at 2. The
                        // space then finds sb.Length 4, equal to 2 + 2. "21" ends in 1 but not 11,
                        // so "St" is lowered and the text becomes "21st Street".
                        if(numberFrom != -1 && sb.Length == capitalizeFrom + 2)
                            {
                            // If non-letter follows only two letters, they are assumed to be ordinal numbers ('st', 'nd', 'rd', 'th').
                            var ordinal = sb.ToString(capitalizeFrom, 2);
                            var numberStr = sb.ToString(numberFrom, capitalizeFrom - numberFrom);
                            int number;
                            if (int.TryParse(numberStr, out number))
                                {
                                // St needs a last digit of 1 other than 11, Nd and Rd need 2 or 3
                                // other than 12 and 13, and Th needs any number above 3. A
                                // mismatch such as "22st" stays "22St".
                                if ((numberStr.EndsWith("1") && !numberStr.EndsWith("11") && ordinal == "St") ||
                                    (number % 10 == 2 && number % 100 != 12 && ordinal == "Nd") ||
                                    (number % 10 == 3 && number % 100 != 13 && ordinal == "Rd") ||
                                    (number > 3 && ordinal == "Th" ))
                                    {
                                    sb[capitalizeFrom] = new string(sb[capitalizeFrom], 1).ToLower(culture)[0];
                                    }
                                }
                            }

                        sb.Append(ch);
                        shouldCapitalize = true;
                        numberFrom = -1;
                    }
                    }
                }

            return sb.ToString();
            }

        /// <summary>
        /// Collapses runs of single ASCII capitals separated by single spaces into one token and
        /// leaves other text as it is. In "J R R Tolkien", the capital-space-capital pattern holds
        /// at 'J'. The inner loop extends end to 4 and stops before "Tolkien", because its 'T' is
        /// followed by a letter. The capitals at 0, 2 and 4 are copied, giving "JRR Tolkien".
        /// </summary>
        public static string CombineInitials(this string input)
            {
            if (string.IsNullOrEmpty(input))
                {
                return input;
                }

            var first = input.AsSpan();
            var second = new char[input.Length].AsSpan();

            int startChar = 0;

            for (int i = 0; i < first.Length; i++)
                {
                // If we spot a capital-space-capital pattern then...
                if (i < first.Length - 2 && first[i] >= 'A' && first[i] <= 'Z' && first.IsWordBreak(i - 1) && first[i + 1] == ' ' && first[i + 2] >= 'A' && first[i + 2] <= 'Z' && first.IsWordBreak(i + 2))
                    {
                    var end = i + 2;
                    while (end < first.Length - 2)
                        {
                        if (first[end + 1] == ' ' && first[end + 2] >= 'A' && first[end + 2] <= 'Z' && first.IsWordBreak(end + 2))
                            {
                            end = end + 2;
                            continue;
                            }
                        break;
                        }

                    for (int j = i, k = 0; j <= end; j += 2, k++)
                        {
                        second[startChar + k] = first[j];
                        }

                    // Advances by the number of capitals copied, (end - i) / 2 + 1, and moves i to
                    // end so the loop resumes after the run.
                    startChar += (end - i) / 2 + 1;
                    i = end;
                    }
                else
                    {
                    second[startChar] = first[i];
                    startChar++;
                    }
                }

            return second.Slice(0, startChar).ToString();
            }

        /// <summary>
        /// True when i lies before the start or at or past the last character, or when exactly one
        /// of span[i] and span[i + 1] is a letter or digit, so a word edge lies between them.
        /// CombineInitials passes i - 1 to require the capital to start a word, and i + 2 to
        /// require the next capital to end one.
        /// </summary>
        private static bool IsWordBreak(this ReadOnlySpan<char> span, int i)
            {
            if (i < 0 || i >= span.Length - 1)
                {
                // We reach the end of the string
                return true;
                }

            var a = char.IsLetterOrDigit(span[i]);
            var b = char.IsLetterOrDigit(span[i + 1]);

            return (a && !b) || (!a && b);
            }

        /// <summary>
        /// An "IES" ending in any case becomes "Y" when it was all upper-case and "y" otherwise:
        /// "PARTIES" gives "PARTY" and "parties" gives "party". Otherwise one trailing s or S is
        /// dropped, as in "CATS" to "CAT". Other words, including empty ones, come back unchanged.
        /// </summary>
        public static string RemovePluralization(this string word)
            {
            if (word.EndsWith("IES", StringComparison.OrdinalIgnoreCase))
                {
                return word.EndsWith("IES", StringComparison.Ordinal)
                    ? word.Substring(0, word.Length - 3) + "Y"
                    : word.Substring(0, word.Length - 3) + "y";
                }

            return word.EndsWith("S", StringComparison.OrdinalIgnoreCase) ? word.Substring(0, word.Length - 1) : word;
            }

        /// <summary>
        /// A trailing y or Y becomes "ies", so "CITY" gives "CITies". A word ending in "ies" in any
        /// case is returned as is. Any other final s or S is replaced by a lower-case s, and every
        /// other word gets "s" appended.
        /// </summary>
        public static string MakePlural(this string word)
            {
            if (word.ToUpperInvariant().EndsWith("Y"))
                {
                return word.Substring(0, word.Length - 1) + "ies";
                }
            if (word.ToUpperInvariant().EndsWith("S"))
                {
                if (word.ToUpperInvariant().EndsWith("IES"))
                    {
                    return word;
                    }
                return word.Substring(0, word.Length - 1) + "s";
                }
            return word + "s";
            }

        /// <summary>
        /// Null or empty input returns "" before start is checked, and start false throws
        /// NotImplementedException. With start true, the result is the prefix both strings share,
        /// compared character by character: "Johns" for "Johnson" and "Johnston".
        /// </summary>
        public static string LongestCommonSubstring(this string s1, string s2, bool start)
            {
            // Start means the substring appears at the start of the 2 strings

            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
                {
                return "";
                }

            if (!start)
            {
                throw new NotImplementedException();
            }

            string response = "";
            for (var i = 0; i < Math.Min(s1.Length, s2.Length); i++)
                {
                if (s1[i] != s2[i])
                    {
                    break;
                    }
                response += s1[i];
                }

            return response;
            }

        public static string NormalizeSpaces(this string s)
            {
            return SpacesRegex.Replace(s.Trim(), " ");
            }

        /// <summary>
        /// True when any word of input equals any word of match after both are upper-cased by
        /// NormalizeString and each word loses its plural ending. "Blue Parties" matches "party"
        /// through "PARTY". Single-letter words are never returned by GetWords, so they never
        /// match.
        /// </summary>
        public static bool WordMatch(this string input, string match)
            {
            var inputWords = NormalizeString(input).GetWords();
            var matchWords = NormalizeString(match).GetWords();

            // Remove any singular or plural at the end to allow a match
            var inputWordsWithoutPluralization = Array.ConvertAll(inputWords, RemovePluralization);
            matchWords = Array.ConvertAll(matchWords, RemovePluralization);

            foreach (var inputWord in inputWordsWithoutPluralization)
                {
                foreach (var matchWord in matchWords)
                    {
                    if (inputWord == matchWord)
                        {
                        return true;
                        }
                    }
                }

            return false;
            }

        /// <summary>
        /// Compares only the first minStemMatchLen characters of both normalized strings. A string
        /// shorter than that is compared whole, so "AB" and "ABC" differ at length 3. A length of 0
        /// matches without looking at the strings.
        /// </summary>
        public static bool StemMatch(this string input, string candidate, int minStemMatchLen)
            {
            if (minStemMatchLen == 0)
                {
                return true;
                }

            input = NormalizeString(input).SafeLeft(minStemMatchLen);
            candidate = NormalizeString(candidate).SafeLeft(minStemMatchLen);

            return input.Equals(candidate);
            }

        /// <summary>
        /// Parses every maximal run of digits as a base-10 int and returns them in order: "Flat
        /// 12B, 3-5 Road" gives 12, 3 and 5. Results are cached per input string, so a repeated
        /// string gets back the same array instance, and changing its contents would change later
        /// results.
        /// </summary>
        public static int[] ExtractNumbers(this string input)
            {
        lock (NumbersCache)
            {
            int[] result;
            if (NumbersCache.TryGetValue(input, out result))
                {
                return result;
                }

            var numbers = new List<int>();

            var in_number = false;
            var current_number = 0;

            foreach (var ch in input)
                {
                if (char.IsDigit(ch))
                    {
                    current_number = current_number * 10 + (ch - '0');
                    in_number = true;
                    }
                else
                    {
                    if (in_number)
                        {
                        numbers.Add(current_number);
                        }

                    in_number = false;
                    current_number = 0;
                    }
                }
            if (in_number)
                {
                numbers.Add(current_number);
                }

            result = numbers.ToArray();
            NumbersCache?.Add(input, result);
            return result;
                }
        }

        public static bool ContainsVowels(this string input)
            {
            return input.Any(IsVowel);
            }

        /// <summary>
        /// Returns the same instance when every character is at most U+007F. Otherwise the text is
        /// re-encoded from UTF-8 to ASCII with an empty replacement, which drops each non-ASCII
        /// character, so "café" becomes "caf".
        /// </summary>
        public static string RemoveNonASCIIChars(this string input)
            {
            if (input == null)
                {
                throw new ArgumentNullException();
                }

            var asciiInput = true;
            foreach (var ch in input)
                {
                if (ch > '\u007F')
                    {
                    asciiInput = false;
                    break;
                    }
                }

            if (asciiInput)
                {
                return input;
                }

            // Change non-ASCII characters to empty string.
            return Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8,
                Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                    new EncoderReplacementFallback(String.Empty),
                    new DecoderExceptionFallback()),
                Encoding.UTF8.GetBytes(input)));
            }

        /// <summary>
        /// Runs FastIndexOf on the remainder from startIndex and shifts a hit back by startIndex. A
        /// start of 0 skips the copy, and a start equal to source.Length searches an empty
        /// remainder.
        /// </summary>
        public static int FastIndexOf(this string source, string pattern, int startIndex)
            {
            if (startIndex == 0)
                {
                return source.FastIndexOf(pattern);
                }

            var substr = source.Substring(startIndex);
            var index = substr.FastIndexOf(pattern);
            return index == -1 ? -1 : startIndex + index;
            }

        /// <summary>
        /// Candidates come from IndexOf on pattern[0], limited to the first nmax positions where
        /// the whole pattern still fits. Each candidate is tested on pattern[1] before the
        /// remaining characters are compared one by one. For "abcde" and "de", nmax is 5 - 2 + 1 =
        /// 4, so candidates lie at 0 to 3 and source[index + i] stays in range.
        /// </summary>
        public static int FastIndexOf(this string source, string pattern)
            {
            if (pattern == null)
                {
                throw new ArgumentNullException();
                }

            // The following code is based on BMH, adapted to simplified Sunday to look for a one-character suffix.

            if (pattern.Length == 0)
                {
                return 0; // Empty pattern maches at first position.
                }

            if (pattern.Length == 1)
                {
                // Suffix is too short.
                return source.IndexOf(pattern[0]);
                }

            var nmax = source.Length - pattern.Length + 1;

            if (nmax < 1)
                {
                // Pattern is too long.
                return -1;
                }

            var skip = pattern[0];
            var suffix = pattern[1];

            var index = source.IndexOf(skip, 0, nmax);

            while (index != -1)
                {
                if (source[index + 1] != suffix)
                    {
                    index = source.IndexOf(skip, index + 1, nmax - (index + 1));
                    }
                else
                    {
                    var found = true;
                    for (var i = 2; i < pattern.Length; ++i)
                        {
                        if (source[index + i] != pattern[i])
                            {
                            found = false;
                            break;
                            }
                        }
                    if (found)
                        {
                        break;
                        }

                    index = source.IndexOf(skip, index + 1, nmax - (index + 1));
                    }
                }

            return index == -1 ? -1 : index;
            }

        public static bool IsVowel(this char ch)
            {
            switch (ch)
                {
                case 'a':
                case 'e':
                case 'i':
                case 'o':
                case 'u':
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                case 'U':
                    return true;
                }

            return false;
            }

        /// <summary>
        /// Sorts with the default string ordering and yields a value only when it does not start
        /// with the last value yielded. Extensions of earlier values and duplicates are therefore
        /// dropped: "abc", "ab", "abd", "b" yields "ab" and "b". Values are produced lazily during
        /// enumeration.
        /// </summary>
        public static IEnumerable<string> UniquePrefixes(this IEnumerable<string> list)
            {
            string prefix = null;

            foreach (var value in list.OrderBy(value => value))
                {
                if ((prefix == null) || (!value.StartsWith(prefix)))
                    {
                    prefix = value;

                    yield return value;
                    }
                }
            }

        /// <summary>
        /// After sorting, a value is yielded only when the next one does not start with it, so
        /// prefixes of later values are dropped and duplicates collapse to one. "abc", "ab", "abd",
        /// "b" yields "abc", "abd" and "b". An empty sequence yields nothing, and the last value is
        /// always kept.
        /// </summary>
        public static IEnumerable<string> RemovePrefixes(this IEnumerable<string> list)
            {
            string prefix = null;

            foreach (var value in list.OrderBy(value => value))
                {
                if ((prefix != null) && (!value.StartsWith(prefix)))
                    {
                    yield return prefix;
                    }

                prefix = value;
                }

            if (prefix != null)
                {
                yield return prefix;
                }
            }

        /// <summary>
        /// After NormalizeString, skips spaces and maps E, I, O and U to A, leaving Y and other
        /// characters alone. A character equal to the last one kept is dropped unless it is a
        /// digit. "Mississippi" becomes "MASASAPA", and "1100" stays "1100".
        /// </summary>
        public static string ToPSoundex(this string s)
            {
            // Convert vowels to A and remove duplicate adjacent symbols.

            var o = NormalizeString(s).AsSpan();
            var r = new char[o.Length].AsSpan();

            var j = 0;
            var last = (char)0;

            for (var i = 0; i < o.Length; i++)
                {
                var ch = o[i];

                switch (ch)
                    {
                    // A skipped space does not reset last, so "AB BC" gives "ABC".
                    case ' ':
                        continue;
                    case 'E':
                    case 'I':
                    case 'O':
                    case 'U':
                        ch = 'A';
                        break;
                    }

                if (ch == last)
                    {
                    if (ch < '0' || ch > '9')
                        {
                        continue;
                        }
                    }

                last = ch;

                r[j] = ch;
                j++;
                }

            return r.Slice(0, j).ToString();
            }

        /// <summary>
        /// FormD splits accented letters into a base letter plus non-spacing marks; the marks are
        /// dropped and the rest is recomposed, so "Crème" gives "Creme".
        /// </summary>
        public static string RemoveDiacritics(this string input)
            {
            var temp = input.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(temp.Length);
            foreach (var ch in temp)
                {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    {
                    sb.Append(ch);
                    }
                }
            return sb.ToString().Normalize(NormalizationForm.FormC);
            }

        /// <summary>
        /// Null or empty input is returned as is, and a casing value other than the three handled
        /// leaves the text unchanged. ProperCase calls ToProper with name off, so the Mc, Mac and
        /// O' handling does not apply.
        /// </summary>
        public static string ApplyCase(this string s, StringCasing casing, CultureInfo culture)
            {
            if (String.IsNullOrEmpty(s))
                {
                return s;
                }

            switch (casing)
                {
                case StringCasing.UpperCase:
                    s = s.ToUpper(culture);
                    break;
                case StringCasing.LowerCase:
                    s = s.ToLower(culture);
                    break;
                case StringCasing.ProperCase:
                    s = s.ToProper(false, culture);
                    break;
                }

            return s;
            }

        /// <summary>
        /// Inserts a space before each ASCII capital that directly follows a lower-case letter, so
        /// "parseHTMLString" becomes "parse HTMLString".
        /// </summary>
        public static string SplitCamelCase(this string inputString)
            {
            // Added lowercase check to avoid splitting acronyms like ABC
            return Regex.Replace(inputString, "(?<=[a-z])([A-Z])", " $1", RegexOptions.Compiled).Trim();
            }

        /// <summary>
        /// Also reports how many characters of source the match covers, which under
        /// culture-sensitive comparisons can differ from searchValue.Length. When there is no
        /// match, both outputs are -1 and the result is false.
        /// </summary>
        public static bool Find(this string source, string searchValue, int searchIndex, StringComparison comparisonType,
            out int matchIndex, out int matchLength)
            {
            matchIndex = source.IndexOf(searchValue, searchIndex, comparisonType);

            if (matchIndex == -1)
            {
                matchLength = -1;
                return false;
            }

            matchLength = FindMatchLength(source.Substring(searchIndex), searchValue, comparisonType, matchIndex - searchIndex);

            return true;
            }

        /// <summary>
        /// Tries the length of searchValue first, capped at what remains after matchIndex. It then
        /// alternates one shorter and one longer, widening each round, and returns the first length
        /// whose source text compares equal to all of searchValue. A 4-character value equal to 5
        /// source characters is tried at 4, 3 and then 5, returning 5. -1 means no length worked.
        /// </summary>
        private static int FindMatchLength(string source, string searchValue,
            StringComparison comparisonType, int matchIndex)
            {
            var remainingMatchLen = source.Length - matchIndex;
            int tentativeMatchLen = Math.Min(searchValue.Length, remainingMatchLen);

            if (CompareSubstring(source, matchIndex, tentativeMatchLen, searchValue, 0,
                    searchValue.Length, comparisonType) == 0)
                {
                return tentativeMatchLen;
                }

            var shorterLen = tentativeMatchLen - 1;
            var longerLen = tentativeMatchLen + 1;

            while (shorterLen >= 0 || longerLen <= remainingMatchLen)
                {
                if (shorterLen >= 0)
                    {
                    if (CompareSubstring(source, matchIndex, shorterLen, searchValue, 0,
                            searchValue.Length, comparisonType) == 0)
                        {
                        return shorterLen;
                        }

                    shorterLen--;
                    }

                if (longerLen <= remainingMatchLen)
                    {
                    if (CompareSubstring(source, matchIndex, longerLen, searchValue, 0,
                            searchValue.Length, comparisonType) == 0)
                        {
                        return longerLen;
                        }

                    longerLen++;
                    }
                }

            return -1;
            }

        /// <summary>
        /// Maps comparisonType to the current or invariant culture's CompareInfo with matching
        /// options; the ordinal kinds use the invariant CompareInfo with Ordinal or
        /// OrdinalIgnoreCase. Zero means the two ranges are equal, and any other comparison value
        /// throws ArgumentException.
        /// </summary>
        public static int CompareSubstring(string strA, int indexA, int lengthA, string strB, int indexB,
            int lengthB, StringComparison comparisonType)
            {
            switch (comparisonType)
                {
                case StringComparison.CurrentCulture:
                    return CultureInfo.CurrentCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.None);
                case StringComparison.CurrentCultureIgnoreCase:
                    return CultureInfo.CurrentCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.IgnoreCase);
                case StringComparison.InvariantCulture:
                    return CultureInfo.InvariantCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.None);
                case StringComparison.InvariantCultureIgnoreCase:
                    return CultureInfo.InvariantCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.IgnoreCase);
                case StringComparison.Ordinal:
                    return CultureInfo.InvariantCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.Ordinal);
                case StringComparison.OrdinalIgnoreCase:
                    return CultureInfo.InvariantCulture.CompareInfo.Compare(strA, indexA, lengthA, strB, indexB,
                        lengthB, CompareOptions.OrdinalIgnoreCase);
                default:
                    throw new ArgumentException("The string comparison type is not supported.", "comparisonType");
                }
            }

        /// <summary>
        /// Trims the title, removes every character the platform reports as invalid in file names
        /// or paths, and appends a dot and extension. A name longer than 160 characters is cut to
        /// its first 156, so a 200-character title keeps 156 while a 158-character one is kept
        /// whole.
        /// </summary>
        public static string AsFileName(this string title, string extension)
            {
            var name = title.Trim();
            foreach (var ch in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(ch.ToString(), "");
            }

            foreach (var ch in Path.GetInvalidPathChars())
            {
                name = name.Replace(ch.ToString(), "");
            }

            if (name.Length > 160)
                {
                name = name.Remove(156);
                }

            return name + "." + extension;
            }

        #endregion
        }
    }
