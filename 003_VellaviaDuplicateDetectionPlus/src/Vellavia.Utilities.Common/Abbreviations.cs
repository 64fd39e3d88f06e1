/*
 * Keeps word-to-abbreviation pairs and uses them in both directions: shortening text (whole tokens
 * or longest-first substrings), expanding abbreviations into every combination of full words, and
 * suggesting abbreviated forms of a prefix. Data arrives through Add or in bulk through
 * LoadFromResourceFile, which holds back sorting until the end of the load. Three collections must
 * stay consistent: a lookup map, a list ordered by word length and an expansion map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public class Abbreviations
    {
        /// <summary>
        /// Splitting on zero-width boundaries keeps separators as their own tokens, so "12 MAIN ST"
        /// gives "", "12", " ", "MAIN", " ", "ST", "" and joining the tokens rebuilds the line.
        /// </summary>
        private static readonly Regex WordBreakRegex = new Regex(@"\b", RegexOptions.Compiled);

        /// <summary>
        /// Word to abbreviation; adding the same word again overwrites the earlier abbreviation.
        /// </summary>
        private readonly IDictionary<string, string> _abbreviations;
        /// <summary>
        /// The same pairs, duplicates kept, sorted longest word first so AbbreviateSimple replaces
        /// longer words before any shorter words they contain.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _abbreviationsByLength;
        /// <summary>
        /// Abbreviation to its valid expansions; a word added without a valid expansion may be
        /// keyed to the same list instance.
        /// </summary>
        private readonly IDictionary<string, IList<string>> _expansions;
        /// <summary>
        /// While true, Add skips the per-call sort so a bulk load sorts only once.
        /// </summary>
        private bool _loading;

        public Abbreviations()
        {
            _abbreviations = new Dictionary<string, string>();
            _abbreviationsByLength = new List<KeyValuePair<string, string>>();
            _expansions = new Dictionary<string, IList<string>>();
        }

        public void Add(string word, string abbreviation, bool validExpansion)
        {
            _abbreviations[word] = abbreviation;
            _abbreviationsByLength.Add(new KeyValuePair<string, string>(word, abbreviation));
            if (!_loading)
                SortAbbreviationsByLength();

            // Marked expansions are appended to the abbreviation's list, which is created on first
            // use.
            if (validExpansion)
            {
                IList<string> words;
                if (!_expansions.TryGetValue(abbreviation, out words))
                {
                    words = new List<string>();
                    _expansions.Add(abbreviation, words);
                }
                words.Add(word);
            }
            else
            {
                IList<string> words;
                // Otherwise the word shares the abbreviation's existing list, so expanding the
                // word gives the abbreviation's full words; this only happens if a valid expansion
                // for that abbreviation was added earlier, so load order matters.
                if (_expansions.TryGetValue(abbreviation, out words) && !_expansions.ContainsKey(word))
                    _expansions.Add(word, words);
            }
        }

        private void SortAbbreviationsByLength()
        {
            // The negated comparison sorts by descending key length; List.Sort is unstable, so
            // equal-length entries keep no fixed order.
            _abbreviationsByLength.Sort((x, y) => -1 * x.Key.Length.CompareTo(y.Key.Length));
        }

        public void LoadFromResourceFile(string text)
        {
            _loading = true;
            using (StringReader sr = new StringReader(text))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    // Reading stops at the first empty line, so anything after a blank line is
                    // never loaded.
                    if (string.IsNullOrEmpty(line))
                        break;
                    // Every line must contain a tab; otherwise IndexOf returns -1 and Substring
                    // throws ArgumentOutOfRangeException.
                    int i = line.IndexOf('\t');
                    string word = line.Substring(0, i);
                    string abbreviation = line.Substring(i + 1);
                    // A trailing " *" marks a valid expansion, e.g. "SAINT\tST *" adds ST with the
                    // valid expansion SAINT.
                    bool validExpansion = abbreviation.EndsWith(" *");
                    if (validExpansion)
                        abbreviation = abbreviation.Substring(0, abbreviation.Length - 2);
                    Add(word, abbreviation, validExpansion);
                }
            }
            _loading = false;
            SortAbbreviationsByLength();
        }

        public string[] ExpandAbbreviations(string line)
        {
            // Null or empty input comes back as a one-element array holding that same value.
            if (string.IsNullOrEmpty(line))
                return new[] { line };
            line = line.NormalizeString();
            string[] words = WordBreakRegex.Split(line);

            // Never expand abbreviations if line already has lots of 1 or 2 letter words
            if (words.Count(s => !string.IsNullOrEmpty(s.Trim()) && s.Length == 1) >= 3 ||
                words.Count(s => !string.IsNullOrEmpty(s.Trim()) && s.Length <= 2) >= 5)
            {
                // The result holds the normalized line, not the caller's original string.
                return new[] { line };
            }

            // Each token gets an array of alternatives, and slot 0 is always the token as written.
            string[][] options = new string[words.Length][];
            IList<string> tempList;
            int resultsCount = 1;
            bool isFirstWordOfNewPhrase = true;
            for (int i = 0; i < words.Length; i++)
            {
                // Avoid expanding 'st' into 'saint' if it is the first word, but 'st' is not the entire line
                if (isFirstWordOfNewPhrase && words[i].Trim().Equals("ST", StringComparison.OrdinalIgnoreCase) && words[i] != line)
                    options[i] = new[] { words[i] };
                else if (_expansions.TryGetValue(words[i], out tempList))
                {
                    // Slot 0 is left free for the original; e.g. a list [SAINT, STREET] becomes
                    // ["ST", "SAINT", "STREET"].
                    options[i] = new string[tempList.Count + 1];
                    tempList.CopyTo(options[i], 1);
                }
                else
                    options[i] = new[] { words[i] };
                options[i][0] = words[i]; // Never expand this part
                // The count is the product of option counts, so two tokens with 3 options each
                // give 9 results; nothing caps this growth.
                resultsCount *= options[i].Length; // Multiply out so we know how many possible result strings there are
                // Separator tokens such as ", " are trimmed first, so a comma starts a new phrase
                // and whitespace keeps the current state.
                if (words[i].Trim() == ",")
                    isFirstWordOfNewPhrase = true;
                else if (!string.IsNullOrEmpty(words[i].Trim()))
                    isFirstWordOfNewPhrase = false;
            }

            string[] results = new string[resultsCount];
            // The indexes work like a mixed-radix counter with token 0 as the fastest digit; the
            // first result, all zeros, is the unchanged line.
            int[] optionIndexes = new int[words.Length];
            for (int i = 0; i < resultsCount; i++)
            {
                StringBuilder sb = new StringBuilder();
                for (int j = 0; j < optionIndexes.Length; j++)
                    sb.Append(options[j][optionIndexes[j]]);
                results[i] = sb.ToString();

                // Increment option indexes for next result
                for (int j = 0; j < optionIndexes.Length; j++)
                    if (optionIndexes[j] < options[j].Length - 1)
                    {
                        optionIndexes[j]++;
                        break;
                    }
                    else
                        optionIndexes[j] = 0;
            }
            return results;
        }

        public string AbbreviateWords(string line)
        {
            // Only whole tokens are replaced, and the default dictionary comparer makes matching
            // exact and case-sensitive.
            IEnumerable<string> words = WordBreakRegex.Split(line).Select(AbbreviateWord);
            return string.Join("", words);
        }

        public string AbbreviateWord(string word)
        {
            string abbreviation;
            if (_abbreviations.TryGetValue(word, out abbreviation))
                return abbreviation;
            return word;
        }

        public string[] AbbreviatePossibleWordCompletions(string wordPrefix, bool ignoreWordBoundaries)
        {
            if (ignoreWordBoundaries)
            {
                List<string> words = new List<string>();
                words.Add(wordPrefix);

                // For each overlap length i, the last i characters of the prefix must equal the
                // first i characters of a word; e.g. prefix "12 MAI" with MAIN→MN matches at i=3
                // and adds "12 MN".
                foreach (var ab in _abbreviations)
                    for (int i = 1; i <= Math.Min(ab.Key.Length, wordPrefix.Length); i++)
                        if (wordPrefix.Substring(wordPrefix.Length - i) == ab.Key.Substring(0, i))
                            words.Add(wordPrefix.Substring(0, wordPrefix.Length - i) + ab.Value);

                return words.UniquePrefixes().ToArray();
            }
            // Without boundary matching, the whole prefix must start a dictionary word; the result
            // holds those words' abbreviations plus the prefix itself.
            return _abbreviations.Where(kvp => kvp.Key.StartsWith(wordPrefix))
                                    .Select(kvp => kvp.Value)
                                    .Union(new[] { wordPrefix })
                                    .Distinct()
                                    .ToArray();
        }

        public string AbbreviateSimple(string line)
        {
            if (string.IsNullOrEmpty(line))
                return line;
            List<AbbreviationPart> parts = new List<AbbreviationPart>() { new AbbreviationPart { Text = line, Abbreviation = false } };
            // Counts the parts that have not been replaced; once it reaches 0 nothing is left to
            // search and the outer loop stops.
            int partsCount = 1;
            bool hasAbbreviation = false;
            foreach (var abbreviation in _abbreviationsByLength)
            {
                for (int i = 0; i < parts.Count && partsCount > 0; i++)
                    if (!parts[i].Abbreviation)
                    {
                        // Matching works on substrings, not tokens; e.g. with STREET→ST, "MAIN
                        // STREET" splits into "MAIN " and a frozen "ST".
                        int idx = parts[i].Text.FastIndexOf(abbreviation.Key);
                        if (idx != -1)
                        {
                            if (idx > 0)
                            {
                                string spl = parts[i].Text.Substring(0, idx);
                                parts.Insert(i, new AbbreviationPart { Text = spl, Abbreviation = false });
                                // After the leading text is inserted before it, i moves back onto
                                // the matched part; any text after the match becomes part i+1, so
                                // the loop searches it next.
                                i++; partsCount++;
                            }
                            if (idx + abbreviation.Key.Length < parts[i].Text.Length)
                            {
                                string spl = parts[i].Text.Substring(idx + abbreviation.Key.Length);
                                parts.Insert(i + 1, new AbbreviationPart { Text = spl, Abbreviation = false });
                                partsCount++;
                            }
                            parts[i].Text = abbreviation.Value;
                            parts[i].Abbreviation = true;
                            partsCount--;
                            hasAbbreviation = true;
                        }
                    }
                if (partsCount == 0)
                    break;
            }

            // With no match the original string instance is returned unchanged.
            if (!hasAbbreviation)
                return line;

            StringBuilder sb = new StringBuilder(line.Length);
            foreach (var part in parts)
                sb.Append(part.Text);
            return sb.ToString();
        }

        public bool IsAbbreviation(string word)
        {
            // This is also true for full words that were linked to an abbreviation's expansion
            // list in Add.
            return _expansions.ContainsKey(word);
        }

        /// <summary>
        /// A mutable piece of the line; Abbreviation marks replaced text so that shorter keys never
        /// match inside an inserted abbreviation.
        /// </summary>
        class AbbreviationPart
        {
            public string Text;
            public bool Abbreviation;
        }
    }
}
