using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Vellavia.Utilities.Common;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class CompaniesHouseName
	{
		#region object properties and constructors

		/// <summary>Gets the match options used to compare two CompanyHouseName objects.</summary>
		public CompaniesHouseNameMatchOptions MatchOptions { get; set; }

		/// <summary>Gets the original Business Name used to generate this object.</summary>
		/// <remarks>May not match the value of BusinessName, GenericBusinessIdentifiers  or LegalIdentifier if parsing options were used on parsing.</remarks>
		public string OriginalBusinessName { get; }

		/// <summary>Gets the parsed business name.</summary>
		public string BusinessName { get; }

		/// <summary>Gets the parsed generic business identifier as a space seperated string.</summary>
		public string GenericBusinessIdentifiers { get; }

		/// <summary>Gets the legal identifier.</summary>
		public string LegalIdentifier { get; }

		#endregion

		#region Static constructors and members

		/// <summary>
		/// The reference tables are loaded once from embedded resources. A missing resource or a
		/// malformed line fails the static constructor, and every later use of the type fails with
		/// it.
		/// </summary>
		private static readonly List<string> PunctuationList;
		private static readonly IDictionary<string, string> LegalIdentifiersList;
		private static readonly IDictionary<Regex, string> SameAsList;
		private static readonly string[] GenericBusinessIdentifiersList;
		private static readonly string[] ExtendedGenericBusinessIdentifiersList;
		/// <summary>
		/// This is anchored to the start. "THE " needs its trailing space, but nothing has to
		/// follow "WWW".
		/// </summary>
		private static readonly Regex LeadingWords;
		/// <summary>
		/// This matches one innermost pair of parentheses plus the whitespace on both sides.
		/// RemoveBrackets repeats until none remain, so nested pairs are removed from the inside
		/// out.
		/// </summary>
		private static readonly Regex Brackets;

		/// <summary>Statically loads the reference data tables.</summary>
		static CompaniesHouseName()
		{
			PunctuationList = new List<string>();
			LegalIdentifiersList = new Dictionary<string, string>();
			SameAsList = new Dictionary<Regex, string>();

			// basic legal terminators.
			using (Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources.LegalIdentifiers.txt"))
			{
				using (StreamReader reader = new StreamReader(fileStream))
				{
					while (true)
					{
						string line = reader.ReadLine();

						// Reading stops at the first empty line, so anything after a blank line in
						// the resource is ignored.
						if (string.IsNullOrEmpty(line))
						{
							break;
						}

						// Each line must be "key<TAB>value". A line without a tab throws on
						// parts[1], and a repeated key throws on Add.
						var parts = line.Split('\t');
						LegalIdentifiersList.Add(parts[0], parts[1]);
					}
				}
			}

			// punctuation
			using (Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources.Punctuation.txt"))
			{
				using (StreamReader reader = new StreamReader(fileStream))
				{
					while (true)
					{
						string line = reader.ReadLine();

						if (string.IsNullOrEmpty(line))
						{
							break;
						}

						PunctuationList.Add(line);
					}
				}
			}

			// business generic terminators.
			GenericBusinessIdentifiersList = LoadBusinessIdentifiers("GenericBusinessIdentifiers");
			ExtendedGenericBusinessIdentifiersList = LoadBusinessIdentifiers("ExtendedGenericBusinessIdentifiers");

			// particular words that mean the same thing.
			using (Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources.SameAs.txt"))
			{
				using (StreamReader reader = new StreamReader(fileStream))
				{
					while (true)
					{
						string line = reader.ReadLine();

						if (string.IsNullOrEmpty(line))
						{
							break;
						}

						var parts = line.Split('\t');
						// The key is used as raw regex text. The groups capture the bounding
						// start, end or whitespace, so only whole words match and the replacement
						// can put the boundary back.
						Regex regexMatch = new Regex("(^|\\s)" + parts[0] + "($|\\s)", RegexOptions.Compiled);

						SameAsList.Add(regexMatch, parts[1]);
					}
				}
			}

			// These patterns have no capture groups, so every digit is replaced wherever it
			// appears. For example, "4U" becomes "FOURU" and "10" becomes "ONEO".
			SameAsList.Add(new Regex("0", RegexOptions.Compiled), "O");
			SameAsList.Add(new Regex("1", RegexOptions.Compiled), "ONE");
			SameAsList.Add(new Regex("2", RegexOptions.Compiled), "TWO");
			SameAsList.Add(new Regex("3", RegexOptions.Compiled), "THREE");
			SameAsList.Add(new Regex("4", RegexOptions.Compiled), "FOUR");
			SameAsList.Add(new Regex("5", RegexOptions.Compiled), "FIVE");
			SameAsList.Add(new Regex("6", RegexOptions.Compiled), "SIX");
			SameAsList.Add(new Regex("7", RegexOptions.Compiled), "SEVEN");
			SameAsList.Add(new Regex("8", RegexOptions.Compiled), "EIGHT");
			SameAsList.Add(new Regex("9", RegexOptions.Compiled), "NINE");

			// words at the current word that need to be removed.
			LeadingWords = new Regex(@"^(THE |WWW)", RegexOptions.Compiled);

			// any bracket, see http://stackoverflow.com/questions/546433/regular-expression-to-match-balanced-parentheses
			Brackets = new Regex(@"(?<bracket>\s*\([^()]*\)\s*)", RegexOptions.Compiled);
		}

		/// <summary>
		/// Returns each identifier reversed, with a trailing ' ', '.' or '@'. A trailing identifier
		/// in a name then becomes a leading one in the reversed name.
		/// </summary>
		private static string[] LoadBusinessIdentifiers(string identifiers)
		{
			var identifierList = new List<string>();
			using (Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Address.Core.Resources." + identifiers + ".txt"))
			{
				using (StreamReader reader = new StreamReader(fileStream))
				{
					while (true)
					{
						string line = reader.ReadLine();

						if (string.IsNullOrEmpty(line))
						{
							break;
						}

						// For example, "LTD" gives "DTL ", "DTL." and "DTL@". Reversed, a name
						// ending in " LTD" starts with "DTL ".
						string reversed = ReverseString(line);
						identifierList.Add(reversed + " ");
						identifierList.Add(reversed + ".");
						identifierList.Add(reversed + "@");
					}
				}
			}

			// Ensure we sort the list, so we can do a binary search
			identifierList.Sort();

			// List.Sort and Array.BinarySearch both use the default string comparer. They must
			// keep using the same comparer, or the search returns wrong indexes.
			return identifierList.ToArray();
		}

		#endregion
		#region Constructors
		/// <summary>Creates an instance from a raw business name, parsing options can then be used to generate the various parts.</summary>
		/// <param name="businessName">The raw business name to parse.</param>
		public CompaniesHouseName(string businessName)
			: this(businessName, CompaniesHouseNameMatchOptions.None)
		{ }
		public CompaniesHouseName(string businessName, CompaniesHouseNameMatchOptions matchOptions)
			: this(businessName, matchOptions, CompaniesHouseNameParseOptions.Default)
		{
		}

		public CompaniesHouseName(string businessName, CompaniesHouseNameMatchOptions matchOptions, CompaniesHouseNameParseOptions parseOptions)
		{
			MatchOptions = matchOptions;
			OriginalBusinessName = businessName;
			string genericBusinessIdentifiers, legalIdentifier;
			// Parse reads MatchOptions and OriginalBusinessName, so both must be set before this
			// call. A null businessName throws at ToUpperInvariant.
			BusinessName = Parse(parseOptions, out genericBusinessIdentifiers, out legalIdentifier);
			GenericBusinessIdentifiers = genericBusinessIdentifiers;
			LegalIdentifier = legalIdentifier;
		}

		/// <remarks>Left for backwards compatibility, use the CompaniesHouseNameParseOptions.IgnoreSpaces parse option to change this instead.</remarks>
		[Obsolete("Use CompaniesHouseNameParseOptions.IgnoreSpaces instead of this constructor")]
		public CompaniesHouseName(string businessName, bool ignoreSpaces, CompaniesHouseNameMatchOptions matchOptions, CompaniesHouseNameParseOptions parseOptions)
			: this(businessName, matchOptions, parseOptions | (ignoreSpaces ? CompaniesHouseNameParseOptions.IgnoreSpaces : 0))
		{ }

		public CompaniesHouseName(string businessName, string genericBusinessIdentifiers, string legalIdentifiers)
			: this(businessName, genericBusinessIdentifiers, legalIdentifiers, CompaniesHouseNameMatchOptions.None)
		{ }

		/// <summary>
		/// No parsing is done here, and the parts are taken as given. OriginalBusinessName stays
		/// null, so comparisons never add the original-name score.
		/// </summary>
		public CompaniesHouseName(string businessName, string genericBusinessIdentifiers, string legalIdentifiers, CompaniesHouseNameMatchOptions matchOptions)
		{
			MatchOptions = matchOptions;
			BusinessName = businessName;
			GenericBusinessIdentifiers = genericBusinessIdentifiers;
			LegalIdentifier = legalIdentifiers;
		}

		#endregion

		#region Parsing Methods

		private static string ReverseString(string strLine)
		{
			char[] array = strLine.ToCharArray();
			Array.Reverse(array);
			return new string(array);
		}

		/// <summary>Parses an input string with the parse options for identifiers.</summary>
		/// <param name="options">Options to use to parse.</param>
		/// <param name="genericBusinessIdentifiers">Space serparated list of identifiers that imply the business function, e.g. "Ltd" or "Estate Agents".</param>
		/// <param name="legalIdentifier">A generic identifier fo the legal type of the business, e.g. "LIMITEDCOMPANY".</param>
		/// <returns>The parsed business name.</returns>
		private string Parse(CompaniesHouseNameParseOptions options, out string genericBusinessIdentifiers, out string legalIdentifier)
		{
			genericBusinessIdentifiers = string.Empty;
			legalIdentifier = string.Empty;

			// Some match options also switch on parse steps, so more steps can run than
			// parseOptions asks for.
			if (MatchOptions.HasFlag(CompaniesHouseNameMatchOptions.ParseUseExtendedBusinessIdentifiers))
			{
				options |= CompaniesHouseNameParseOptions.ExtendedGenericBusinessTerminators;
			}

			if (MatchOptions.HasFlag(CompaniesHouseNameMatchOptions.ParseIgnoreContentsOfBrackets))
			{
				options |= CompaniesHouseNameParseOptions.IgnoreContentsOfBrackets;
			}

			if (MatchOptions.HasFlag(CompaniesHouseNameMatchOptions.DontApplySRuleForShortName))
			{
				options |= CompaniesHouseNameParseOptions.DontApplySRuleForShortName;
			}


			// Every step below works on upper case, and the tables are matched case-sensitively,
			// so table entries only match in upper case. The steps always run in this fixed order,
			// whatever the flag bit values, and each step sees only what the earlier ones left.
			string working = OriginalBusinessName.ToUpperInvariant();

			// remove spaces from the current string, since identifiers should be seperated from the name with a space anyway -
			// they are identifiers, not correct terminators.
			working = options.HasFlag(CompaniesHouseNameParseOptions.IgnoreSpaces) ? RemoveSpaces(working) : working;

			// ignore - ignores brackets before parsing, e.g. "The Best Coders (UK)" would pass as "The Best Coders"
			working = options.HasFlag(CompaniesHouseNameParseOptions.IgnoreContentsOfBrackets) ? RemoveBrackets(working, ref genericBusinessIdentifiers) : working;

			// ignore - otherwise we can't identify the particular words
			working = options.HasFlag(CompaniesHouseNameParseOptions.Punctuation) ? RemovePunctuation(working, ref genericBusinessIdentifiers) : working;

			// ignore - otherwise some legal terminators will get missed
			working = options.HasFlag(CompaniesHouseNameParseOptions.LegalTerminators) ? IdentifyAndRemoveLegalTerminators(working, options.HasFlag(CompaniesHouseNameParseOptions.IgnoreSpaces), ref legalIdentifier) : working;

			// ignore - otherwise we can't map them directly to their name component
			working = options.HasFlag(CompaniesHouseNameParseOptions.NumbersSymbols) ? StandardiseNumbersAndSymbols(working) : working;

			// ignore - does the actual parsing of generic business terminators, e.g. Ltd, Ltd.
			working = options.HasFlag(CompaniesHouseNameParseOptions.GenericBusinessTerminators) ? IdentifyGenericBusinessTerminators(working, options.HasFlag(CompaniesHouseNameParseOptions.ExtendedGenericBusinessTerminators), ref genericBusinessIdentifiers) : working;

			// ignore - otherwise some "s" will incorrectly be stripped
			working = options.HasFlag(CompaniesHouseNameParseOptions.TerminatingS) ? RemoveTerminatingS(working, options.HasFlag(CompaniesHouseNameParseOptions.DontApplySRuleForShortName)) : working;

			// ignore - max companies house will accept
			working = options.HasFlag(CompaniesHouseNameParseOptions.SixtyCharLimit) ? TakeFirst60Chars(working) : working;

			// ignore - remove leading "The" or "WWW"
			working = options.HasFlag(CompaniesHouseNameParseOptions.LeadingWords) ? RemoveLeadingWords(working) : working;

			// ignore - otherwise big ideas R us is not the same as big ideas r us
			working = options.HasFlag(CompaniesHouseNameParseOptions.Spaces) ? RemoveSpaces(working) : working;

			return working;
		}

		private string IdentifyAndRemoveLegalTerminators(string working, bool ignoreSpaces, ref string legalIdentifier)
		{
			// The first key that ends the string wins, and only one terminator is removed. For
			// overlapping keys, the winner depends on dictionary enumeration order. Without
			// ignoreSpaces a space must come before the key: with key "LIMITED", "ACME LIMITED"
			// becomes "ACME" but "ACMELIMITED" is left as it is.
			foreach (KeyValuePair<string, string> kvp in LegalIdentifiersList)
			{
				string pattern = (ignoreSpaces ? "" : " ") + kvp.Key;
				if (working.EndsWith(pattern))
				{
					// set found identifer
					legalIdentifier = kvp.Value;
					working = working.Substring(0, working.Length - pattern.Length);
					break;
				}
			}

			return working;
		}

		private string StandardiseNumbersAndSymbols(string working)
		{
			foreach (var pair in SameAsList)
			{
				working = pair.Key.Replace(working, m =>
				{
					// Groups.Count is 1 only for the digit patterns, which have no groups. File
					// patterns keep their captured boundaries on each side of the replacement.
					return (m.Groups.Count == 1) ? pair.Value : m.Groups[1].Value + pair.Value + m.Groups[2].Value;
				});
			}

			return working;
		}

		private string IdentifyGenericBusinessTerminators(string working, bool extended, ref string genericBusinessIdentifiers)
		{
			string[] businessIdentifiers = extended ? ExtendedGenericBusinessIdentifiersList : GenericBusinessIdentifiersList;
			string identifiersInName = ReverseString(working);
			bool identifierFound = false;
			while (true)
			{
				// Peels identifiers off the end of the name, one per pass, by searching the
				// reversed name in the sorted reversed table. A hit means the whole reversed name
				// equals one entry, and the loop stops without stripping it.
				int foundIdentifier = Array.BinarySearch(businessIdentifiers, identifiersInName);

				if (foundIdentifier >= 0)
				{
					break;
				}

				// jump to just before the identifier we need to search for, then to the next one back
				foundIdentifier = ~foundIdentifier - 1;

				// The bitwise complement gives the insertion point. The entry just before it is
				// the largest entry below the name, which is where a prefix of the name would
				// sort. A negative index means the name sorts before every entry.
				if (foundIdentifier < 0)
				{
					break;
				}

				// set match to the next identifier in the list
				var match = businessIdentifiers[foundIdentifier];

				// if the identifier does not exactly match the generic business identifier
				if (!identifiersInName.StartsWith(match))
				{
					// if the identifiers are not the continue, also abort
					var commonMatch = identifiersInName.LongestCommonSubstring(match, true);
					// If the candidate is not a prefix, the longest common substring must itself
					// be an exact entry; otherwise the loop ends.
					foundIdentifier = Array.BinarySearch(businessIdentifiers, commonMatch);

					if (foundIdentifier < 0)
					{
						break;
					}

					// set match to the next identifier in the list
					match = businessIdentifiers[foundIdentifier];
				}


				// strip identifier and update
				identifiersInName = identifiersInName.Substring(match.Length);
				// Reversing back puts the separator first, and Substring(1) drops it. For example,
				// "DTL " gives "LTD".
				var matchedIdentifier = ReverseString(match).Substring(1);

				// add the identifier to the local list with appropriate spacing.
				if (genericBusinessIdentifiers.Length > 0)
				{
					// Identifiers are found from the end of the name, so each one is prepended to
					// keep them in name order.
					genericBusinessIdentifiers = genericBusinessIdentifiers.Insert(0, matchedIdentifier + " ");
				}
				else
				{
					genericBusinessIdentifiers = matchedIdentifier;
				}

				identifierFound = true;
			}

			if (identifierFound)
			{
				// The name is only rebuilt if something was stripped. Otherwise the input is
				// returned unchanged.
				working = ReverseString(identifiersInName);
			}

			return working;
		}

		private string RemovePunctuation(string working, ref string genericBusinessIdentifiers)
		{
			return RemovePunctuationChars(working);
		}

		private static string RemovePunctuationChars(string working)
		{
			foreach (string punct in PunctuationList)
			{
				// Each entry is removed as plain text, in file order, so each entry only sees what
				// earlier removals left.
				working = working.Replace(punct, "");
			}
			return working;
		}

		private string RemoveBrackets(string working, ref string genericBusinessIdentifiers)
		{
			Match m = Brackets.Match(working);
			while (m.Success)
			{
				// A bracket inside the name is replaced by one space so the words on each side
				// stay apart. At either end it is simply dropped. For example, "BEST CODERS (UK)
				// LTD" becomes "BEST CODERS LTD", and "BEST CODERS (UK)" becomes "BEST CODERS".
				if (m.Index > 0 && m.Index + m.Length < working.Length)
				{
					working = working.Substring(0, m.Index) + " " + working.Substring(m.Index + m.Length);
				}
				else
				{
					working = working.Substring(0, m.Index) + working.Substring(m.Index + m.Length);
				}
				m = Brackets.Match(working);
			}
			return working;
		}

		private string RemoveTerminatingS(string working, bool longOnly)
		{
			// With longOnly, a name must be over 6 characters to lose its S: "BOSS" is kept, but
			// "BUILDERS" becomes "BUILDER". Without longOnly, any final S is removed. Spaces are
			// still present at this step unless IgnoreSpaces is set, so the length counts them.
			if ((working.EndsWith("S") && !longOnly) || (working.EndsWith("S") && longOnly && working.Length > 6))
			{
				working = working.Substring(0, working.Length - 1);
			}

			return working;
		}

		private string TakeFirst60Chars(string working)
		{
			// The cut comes before leading words and spaces are removed, so the final result can
			// be shorter than 60.
			if (working.Length > 60)
			{
				return working.Substring(0, 60);
			}

			return working;
		}

		private string RemoveLeadingWords(string working)
		{
			return LeadingWords.Replace(working, "");
		}

		private string RemoveSpaces(string working)
		{
			return working.Replace(" ", "");
		}
		#endregion

		#region Comparison Methods

		public override bool Equals(object obj)
		{
			// This uses this instance's MatchOptions, so a.Equals(b) and b.Equals(a) can differ
			// when the two objects have different options.
			CompaniesHouseName chn = obj as CompaniesHouseName;

			return chn != null && this.CompareWithScore(chn);
		}

		public override int GetHashCode()
		{
			// Only BusinessName is hashed.
			return BusinessName.GetHashCode();
		}

		/// <summary>Gets how the names match, values are only meaningful when in context of other values generated versus this one.</summary>
		/// <param name="chn">The comarison name.</param>
		/// <returns>An int showing how well the name matches parts, higher the better.</returns>
		public int GetScore(CompaniesHouseName chn)
		{
			int score;
			this.CompareWithScore(chn, out score);

			return score;
		}

		/// <summary>Compares two CompaniesHouseNames without returning the score.</summary>
		/// <param name="chn">The name to test.</param>
		/// <returns>True if the names match, else false.</returns>
		private bool CompareWithScore(CompaniesHouseName chn)
		{
			int score;
			return this.CompareWithScore(chn, out score);
		}

		/// <summary>Will compare two CompanyHouseNames. Will complete until either a match is found or business names do not match.</summary>
		/// <param name="chn">The comparison target.</param>
		/// <returns>Returns true if a match is found and populates the score.</returns>
		private bool CompareWithScore(CompaniesHouseName chn, out int score)
		{
			// Worked total: identical parsed and original names (over 4 characters),
			// EnsureLegalIdentifiersMatch set, and equal non-empty legal and generic identifiers
			// give 10 + 10 + 5 + 5 = 30.
			score = 0;

			// if match - exact match
			bool match = false;

			// high value - match company name
			if (this.BusinessName == chn.BusinessName)
			{
				score += 10;
				match = true;
			}

			// very high value - match non-company name exactly, e.g. "The best coders" == "The best Coders"
			if (!string.IsNullOrEmpty(OriginalBusinessName) && OriginalBusinessName.Length > 4 && string.Equals(OriginalBusinessName, chn.OriginalBusinessName, StringComparison.InvariantCultureIgnoreCase))
			{
				// This only raises the score. It cannot make a match on its own.
				score += 10;
			}

			// also compare with a fuzzy match if the names differ.
			bool fuzzyFlag;
			int outputScore;
			// The fuzzy match is tried only when the parsed names differ and ScoreAllowLevenshtein
			// is set.
			if (!match && (MatchOptions & CompaniesHouseNameMatchOptions.ScoreAllowLevenshtein) != 0 && FuzzyStringMatch.FuzzyMatch(this.BusinessName, chn.BusinessName, 5, 1, 2, false, 0, out fuzzyFlag, out outputScore))
			{
				match = true;
				score += 5;
			}

			// if no match, returns false.
			if (!match)
			{
				// When this returns false, the score can already hold 10 from the original-name
				// check.
				return false;
			}

			// Without EnsureLegalIdentifiersMatch, the legal check is skipped and adds nothing.
			if (!CompareWithBlanksOption(LegalIdentifier, chn.LegalIdentifier, (MatchOptions & CompaniesHouseNameMatchOptions.ScoreAllowBlankLegalTerminator) != 0, (MatchOptions & CompaniesHouseNameMatchOptions.EnsureLegalIdentifiersMatch) == 0, ref score))
			{
				return false;
			}

			if (MatchOptions.HasFlag(CompaniesHouseNameMatchOptions.ScoreIgnoreBusinessTerminators))
			{
				// Returns before any generic-identifier score is added.
				return true;
			}

			return CompareWithBlanksOption(GenericBusinessIdentifiers, chn.GenericBusinessIdentifiers, (MatchOptions & CompaniesHouseNameMatchOptions.ScoreAllowBlankGenericBusinessTerminator) != 0, false, ref score);
		}

		/// <summary>Will compare two orthoganal parts of a business name, if either of them are null or empty, will return the value of allowBlanks, but if note will return comparison as proper.</summary>
		/// <param name="str1">String 1 to compare</param>
		/// <param name="str2">String 2 to compare</param>
		/// <param name="allowBlanks">Whether to allow on blank</param>
		/// <param name="allowAll">Shortcut, force compare always to be true</param>
		/// <param name="score">The output score. May be altered even if comparison returns false</param>
		private bool CompareWithBlanksOption(string str1, string str2, bool allowBlanks, bool allowAll, ref int score)
		{
			// Returns true without changing the score.
			if (allowAll)
			{
				return true;
			}

			// Null and empty both count as blank. Equal non-empty values add 5, both blank adds 2,
			// and one blank adds 1 when allowed. Any other case fails.
			if (str1 == str2 && !string.IsNullOrEmpty(str1) && !string.IsNullOrEmpty(str2))
			{
				score += 5;
				return true;
			}
			else if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
			{
				score += 2;
				return true;
			}
			else if (allowBlanks && (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2)))
			{
				score += 1;
				return true;
			}
			return false;
		}

		#endregion
	}
}
