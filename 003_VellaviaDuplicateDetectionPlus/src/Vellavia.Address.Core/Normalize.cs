/*
 * Turns address lines and organisation names into comparable forms by stripping junk words,
 * bracketed text, punctuation and locality words, and by abbreviating or expanding words. The
 * static constructor fills three shared stores from embedded text resources before any member
 * runs: a junk-word list, a business-word list sorted for binary search, and one Abbreviations
 * object fed from five files. No method here adds to these stores after the constructor, and the
 * public methods chain string helpers from the utility library over them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Common;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public static class Normalize
	{
		/// <summary>
		/// Splitting on \b keeps the gaps as pieces, e.g. "HIGH ST" gives "", "HIGH", " ", "ST",
		/// "", so joining the pieces with "" rebuilds the text.
		/// </summary>
		private static readonly Regex WordBreakRegex = new Regex(@"\b", RegexOptions.Compiled);
		/// <summary>
		/// Matches from "(" to the first ")" after it, with no nesting.
		/// </summary>
		private static readonly Regex BracketsRegex = new Regex(@"\([^)]*\)", RegexOptions.Compiled);

		private static readonly IList<string> JunkWords = new List<string>();
		private static readonly List<string> BusinessWords = new List<string>();
		private static readonly Abbreviations Abbreviations = new Abbreviations();

		static Normalize()
		{
			// A missing resource gives a null stream, the StreamReader constructor then throws,
			// and the whole class fails to initialize.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources.JunkWords.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				string line;
				// Reading stops at the first empty line as well as at the end of the stream; junk
				// words are stored untrimmed, unlike business words.
				while (!String.IsNullOrEmpty(line = reader.ReadLine()))
				{
					JunkWords.Add(line);
				}
			}

			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources.BusinessWords.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				string line;
				while (!String.IsNullOrEmpty(line = reader.ReadLine()))
				{
					BusinessWords.Add(line.Trim());
				}
				// we need this list sorting so that we can do a binary search on it
				BusinessWords.Sort(StringComparer.InvariantCultureIgnoreCase);
			}

			string[] wordsFiles = new string[] {
				"BuildingAbbreviations",
				"CountyAbbreviations",
				"GeneralAbbreviations",
				"OrganisationAbbreviations",
				"ThorofareAbbreviations"
			};

			foreach (string file in wordsFiles)
			{
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources." + file + ".txt"))
				using (StreamReader reader = new StreamReader(stream))
				{
					Abbreviations.LoadFromResourceFile(reader.ReadToEnd());
				}
			}

		}

		/// <summary>
		/// An exact case-insensitive hit returns true; otherwise only the entry sorting just before
		/// the word is compared, after both sides pass through RemovePluralization.
		/// </summary>
		public static bool IsBusinessWord(string word)
		{
			int idx = BusinessWords.BinarySearch(word, StringComparer.InvariantCultureIgnoreCase);
			if (idx >= 0)
				return true;

			// No exact match - check to see if the last item returned is the same after pluralization is removed
			idx = ~idx - 1;
			if (idx < 0)
				return false;

			if (StringComparer.InvariantCultureIgnoreCase.Compare(StringExtensions.RemovePluralization(word), StringExtensions.RemovePluralization(BusinessWords[idx])) == 0)
				return true;

			return false;
		}

		#region NormalizeBusinessName

		/// <summary>
		/// Null or empty input comes back unchanged, and the result is not trimmed, unlike the
		/// address overload.
		/// </summary>
		public static string NormalizeBusinessName(string name)
		{
			if (String.IsNullOrEmpty(name))
				return name;

			name = name.NormalizeString();

			name = name.RemovePunctuation();

			foreach (string word in JunkWords)
			{
				name = name.RemoveWord(word);
			}

			return name;
		}

		public static string NormalizeBusinessName(IPafAddress address, bool removeLocalityWords)
		{
			if (String.IsNullOrEmpty(address.Organisation))
				return address.Organisation;

			string name = address.Organisation.NormalizeString();

			if (removeLocalityWords)
			{
				// Each bracket run becomes one space, e.g. "X (Y) Z" becomes "X   Z", and this
				// runs before RemovePunctuation.
				name = BracketsRegex.Replace(name, " ").Trim();
			}

			name = name.RemovePunctuation();

			foreach (string word in JunkWords)
			{
				name = name.RemoveWord(word);
			}

			if (removeLocalityWords)
			{
				// Locality fields are stripped in turn from thoroughfare out to county; null or
				// empty fields are skipped inside RemoveLocalityWords.
				name = RemoveLocalityWords(name, address.Thorofare);
				name = RemoveLocalityWords(name, address.DoubleDependantLocality);
				name = RemoveLocalityWords(name, address.DependantLocality);
				name = RemoveLocalityWords(name, address.Locality);
				name = RemoveLocalityWords(name, address.County);
			}

			return name.Trim();
		}

		/// <summary>
		/// Removes from name every \b piece of the normalized text, each piece's abbreviation, the
		/// whole text and the whole text without punctuation.
		/// </summary>
		private static string RemoveLocalityWords(string name, string text)
		{
			if (!String.IsNullOrEmpty(text))
			{
				text = text.NormalizeString();
				string[] words = WordBreakRegex.Split(text);
				IEnumerable<string> abbreviatedWords = words.Select(w => Abbreviations.AbbreviateWord(w));

				
				foreach (string word in words)
				{
					name = name.RemoveWord(word);
				}
				foreach (string word in abbreviatedWords)
				{
					name = name.RemoveWord(word);
				}

				name = name.RemoveWord(text);
				name = name.RemoveWord(text.RemovePunctuation());
			}
			return name;
		}

		#endregion

		public static string[] ExpandAbbreviations(string line)
		{
			return Abbreviations.ExpandAbbreviations(line);
		}

		/// <summary>
		/// Rules apply in order: a "THE OLD " prefix rejects, then the bank rule rejects, then any
		/// business word accepts, then the home suffixes accept; the prefix, suffix and Contains
		/// tests are case-sensitive, and a null name throws.
		/// </summary>
		public static bool IsBusinessName(string name)
		{
			if (name.StartsWith("THE OLD "))
				return false;
			// A name ending in " BANK" is rejected unless it contains one of the listed tokens or
			// "&", e.g. "MILL BANK" returns false here.
			if (name.EndsWith(" BANK") && !name.Contains("HSBC") && !name.Contains("BARCLAYS") && !name.Contains("LLOYDS") && !name.Contains("ROYAL")
				&& !name.Contains("TSB") && !name.Contains("HBOS") && !name.Contains("HALIFAX") && !name.Contains("SANTANDER") && !name.Contains("VIRGIN") 
				&& !name.Contains("METRO") && !name.Contains("CO-OP") && !name.Contains("COOP") && !name.Contains("&"))
				return false;
			string[] words = WordBreakRegex.Split(name);

			foreach (string word in words)
			{
				if (Normalize.IsBusinessWord(word))
					return true;
			}

			if (name.EndsWith("CARE HOME"))
				return true;
			if (name.EndsWith("RETIREMENT HOME"))
				return true;
			if (name.EndsWith("NURSING HOME"))
				return true;
			if (name.EndsWith("RESIDENTIAL HOME"))
				return true;
			if (name.EndsWith("OLD PEOPLES HOME"))
				return true;
			if (name.EndsWith("REST HOME"))
				return true;

			return false;
		}

		public static string Abbreviate(string line)
		{
			return Abbreviate(line, NormalizeOptions.None);
		}

		/// <summary>
		/// Null or empty gives "" rather than null; otherwise the steps run as normalize, optional
		/// junk-word removal, abbreviation, then space, punctuation and non-ASCII removal as
		/// flagged.
		/// </summary>
		public static string Abbreviate(string line, NormalizeOptions options)
		{
			if (String.IsNullOrEmpty(line))
				return "";

			line = line.NormalizeString();

			if (options.HasFlag(NormalizeOptions.RemoveJunkWords))
			{
				foreach (string word in JunkWords)
				{
					bool process = true;
					// With RemoveAddressOnlyJunkWords also set, FLAT is kept; that flag alone
					// removes nothing, since the loop runs only under RemoveJunkWords.
					if (options.HasFlag(NormalizeOptions.RemoveAddressOnlyJunkWords) && word == "FLAT")
						process = false;

					if (process)
						line = line.RemoveWord(word);
				}
			}

			if (!options.HasFlag(NormalizeOptions.IgnoreWordBoundaries))
				line = Abbreviations.AbbreviateWords(line);
			else
				line = Abbreviations.AbbreviateSimple(line);

			if (options.HasFlag(NormalizeOptions.RemoveSpaces))
				line = line.RemoveSpaces();
			if (options.HasFlag(NormalizeOptions.RemovePunctuation))
				line = line.RemovePunctuation();
			if (options.HasFlag(NormalizeOptions.RemoveNonASCIIChars))
				line = line.RemoveNonASCIIChars();

			return line;
		}

		public static string AbbreviateWord(string word)
		{
			return Abbreviations.AbbreviateWord(word);
		}

		public static string[] AbbreviateWithPossibleWordCompletions(string line, NormalizeOptions options)
		{
			// Only the last word is offered completions; a null line throws from Regex.Split.
			string[] words = WordBreakRegex.Split(line).Where(word => word.Length > 0).ToArray();
			if (words.Length == 0)
				return new[] { "" };

			// For "HIGH STR" the pieces are "HIGH", " ", "STR", so "HIGH " is abbreviated as a
			// prefix and "STR" alone gets completions.
			string partialLine = Abbreviate(String.Join("", words, 0, words.Length - 1), options);
			string[] results = Abbreviations.AbbreviatePossibleWordCompletions(Abbreviate(words[words.Length - 1], options), options.HasFlag(NormalizeOptions.IgnoreWordBoundaries));

			for (int cnt = 0; cnt < results.Length; cnt++)
			{
				results[cnt] = partialLine + results[cnt];

				if (options.HasFlag(NormalizeOptions.RemoveSpaces))
					results[cnt] = results[cnt].RemoveSpaces();
				if (options.HasFlag(NormalizeOptions.RemovePunctuation))
					results[cnt] = results[cnt].RemovePunctuation();
				if (options.HasFlag(NormalizeOptions.RemoveNonASCIIChars))
					results[cnt] = results[cnt].RemoveNonASCIIChars();
			}

			return results.CommonPrefixes().ToArray();
		}

		/// <summary>
		/// Sorts, then drops each value that starts with the last kept one, e.g. {STR, AB, ST}
		/// gives AB, ST.
		/// </summary>
		private static IEnumerable<string> CommonPrefixes(this IEnumerable<string> list)
		{
			string prev = null;

			foreach (string val in list.OrderBy(value => value))
			{
				if (prev != null && val.StartsWith(prev))
					continue;

				prev = val;
				yield return val;
			}
		}
	}
}
