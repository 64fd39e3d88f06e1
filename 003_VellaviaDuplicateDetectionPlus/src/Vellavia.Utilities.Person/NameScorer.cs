/*
 * Scores how closely two names match, returning a match level, a score and flags. Nickname pairs
 * and two blacklists are loaded once from embedded text resources by the static constructor.
 * ScoreNames works in stages: blacklist and blank-name shortcuts, then the surnames (fuzzy match,
 * parts of double-barrelled names, or a blank-surname allowance), then, only if a surname level
 * was reached, the first forenames through fuzzy match, nicknames, shared prefix and initials
 * under gender checks, and finally an optional title rule. Scores build from about 100 for the
 * surname plus up to 20 for the forename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.Person.Model;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public static class NameScorer
    {
        /// <summary>
        /// Each entry is "A,B" with the two names in ordinal order, so a lookup finds the pair
        /// whichever name comes first.
        /// </summary>
        private static readonly HashSet<string> Nicknames;
        private static readonly HashSet<string> SurnameBlacklist;
        private static readonly HashSet<string> ForenameBlacklist;
        /// <summary>
        /// Maps each name to every name paired with it in the resource, in either direction, with
        /// case-insensitive keys.
        /// </summary>
        private static readonly IDictionary<string, string[]> FullNicknameList;

        /// <summary>
        /// Runs once before first use; a missing resource gives a null stream, StreamReader throws,
        /// and every later use of the class fails with TypeInitializationException.
        /// </summary>
        static NameScorer()
        {
            Nicknames = LoadNicknames(out FullNicknameList);
            SurnameBlacklist = LoadBlacklist("MatchBlacklist");
            ForenameBlacklist = LoadBlacklist("ForenameBlacklist");
        }

        /// <summary>
        /// Uses default options: all allowances off and gender taken from titles.
        /// </summary>
        public static NameScorerResults ScoreNames(IName input, IName candidate)
        {
            return ScoreNames(input, candidate, new NameScorerOptions
                                                {
                                                });
        }

        public static NameScorerResults ScoreNames(IName input, IName candidate, NameScorerOptions options)
        {
            var results = new NameScorerResults();

            // Compare last name
            var inputLastName = input.Surname.NormalizeString();
            // Surnames are normalized before the blacklist check, so blacklist lines must hold
            // normalized names as an ordered pair; a hit returns the fresh results at level None
            // with score 0.
            var candidateLastName = candidate.Surname.NormalizeString();

            // If we're using our blacklist, process those matches here
            if (options.UseBlacklist && IsBlacklistMatch(inputLastName, candidateLastName, SurnameBlacklist))
                return results;
            
            // The blank-name shortcuts end scoring at Forename level with score 50 before any
            // surname work.
            if (CheckBlankNameOptions(input, candidate, options, results)) 
                return results;

            // Handle the case where both surnames are filled in, we always want to check this first
            if (inputLastName.Length > 0 && candidateLastName.Length > 0)
            {
                bool isMisspelling;
                int misspellingDistance;
                // The fuzzy match reports whether the difference counts as a misspelling and its
                // edit distance.
                if (FuzzyStringMatch.FuzzyMatch(inputLastName, candidateLastName, options.MaxDistanceBreakPoint, options.MaxDistanceShort, options.MaxDistanceLong, options.HalfVowelDistance, options.MinStemMatch, out isMisspelling, out misspellingDistance))
                {
                    results.Level = MatchLevel.Surname;
                    results.Misspelling = isMisspelling;
                    // An exact surname scores 100 and a distance of 2 scores 98.
                    results.Score = 100 - misspellingDistance;
                }
                else
                {
                    // They're not matching, but let's see if we have a double barrelled names in the mix
                    var inputSurnames = input.Surname.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                    // Raw surnames are split here, not the normalized ones; a single-part pair
                    // that failed above gets no second try.
                    var candidateSurnames = candidate.Surname.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);

                    if (inputSurnames.Length > 1 || candidateSurnames.Length > 1)
                    {
                        foreach (var inputSurname in inputSurnames)
                        {
                            foreach (var candidateSurname in candidateSurnames)
                            {
                                // Any pair where at least one part is longer than three characters
                                // is compared without half-vowel distance, and any hit sets a flat
                                // 95: "Smith-Jones" against "Jones" matches on "Jones".
                                if (inputSurname.Length > 3 || candidateSurname.Length > 3)
                                {
                                    bool isMisspelling2;
                                    int misspellingDistance2;
                                    if (FuzzyStringMatch.FuzzyMatch(inputSurname, candidateSurname, options.MaxDistanceBreakPoint, options.MaxDistanceShort, options.MaxDistanceLong, false, options.MinStemMatch, out isMisspelling2, out misspellingDistance2))
                                    {
                                        results.Score = 95;
                                        results.DoubleBarrelled = true;
                                        results.Level = MatchLevel.Surname;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Both surnames blank uses AllowAllBlankSurnameToMatch; exactly one blank uses
                // AllowBlankSurnameToMatch.
                var allowBlankSurnameToMatch = string.IsNullOrEmpty(input.Surname) && string.IsNullOrEmpty(candidate.Surname)
                                                   ? options.AllowAllBlankSurnameToMatch
                                                   : options.AllowBlankSurnameToMatch;

                if (allowBlankSurnameToMatch)
                {
                    results.Level = MatchLevel.Surname;
                    results.BlankSurname = true;
                    // A blank-surname match starts from 70 instead of 100.
                    results.Score = 70;
                }
            }

            // Compare first names
            var inputForenames = input.Forenames;
            var candidateForenames = candidate.Forenames;

            // The first token of Forenames, or empty when the name has no forename at all.
            var inputFirstName = (inputForenames.Length == 0) ? "" : inputForenames[0];
            var candidateFirstName = (candidateForenames.Length == 0) ? "" : candidateForenames[0];

            // The forename stage runs only after a surname-level match and skips blacklisted
            // forename pairs, which are then left at Surname level.
            if (results.Level == MatchLevel.Surname && !(options.UseBlacklist && IsBlacklistMatch(inputFirstName, candidateFirstName, ForenameBlacklist)))
            {
                bool isMisspelling;
                int misspellingDistance;

                // Obviously we want to only attempt a full name match if there are no blank names
                if (inputFirstName.Length > 1 && candidateFirstName.Length > 1 && FuzzyStringMatch.FuzzyMatch(inputFirstName, candidateFirstName, options.MaxDistanceBreakPoint, options.MaxDistanceShort, options.MaxDistanceLong, options.HalfVowelDistance, options.MinStemMatch, out isMisspelling, out misspellingDistance))
                {
                    // A misspelling flag set by the surname is kept; the forename can only add
                    // one.
                    if (!results.Misspelling)
                        results.Misspelling = isMisspelling;

                    var allowFirstNameMatch = true;

                    // An exact forename match skips the gender check, so only a fuzzy forename
                    // match can be refused by conflicting titles.
                    if (misspellingDistance > 0)
                    {
                        // At this point the input and candidate forenames aren't a full match, so we can enforce the gender check
                        var inputGender = options.DeriveGender.DeriveGender(input);
                        var candidateGender = options.DeriveGender.DeriveGender(candidate);

                        allowFirstNameMatch = GendersAreConsistent(inputGender, candidateGender);
                    }

                    if (allowFirstNameMatch)
                    {
                        results.Level = MatchLevel.Forename;
                        // Exact surname plus forename scores 120; surname 100 with a forename at
                        // distance 1 flagged as misspelt scores 100 + 19 - 2 = 117.
                        results.Score += 20 - misspellingDistance;

                        if (isMisspelling)
                            results.Score -= 2;
                    }
                }

                // Still not matched, perhaps we should see if the first names match in a shorter context?
                if (results.Level == MatchLevel.Surname)
                {
                    // Compares prefixes of the shorter length, so "Rob" against "Robert" compares
                    // "Rob" with "Rob"; a blank forename gives length 0 and empty prefixes, which
                    // are equal, so blank forenames reach the initials step.
                    var minLength = Math.Min(inputFirstName.Length, candidateFirstName.Length);
                    var subInputFirst = inputFirstName.Substring(0, minLength);
                    var subCandidateFirst = candidateFirstName.Substring(0, minLength);

                    // We first need to ensure that the genders are consistent
                    var inputGender = options.DeriveGender.DeriveGender(input);
                    var candidateGender = options.DeriveGender.DeriveGender(candidate);
                    var allowFirstNameMatch = GendersAreConsistent(inputGender, candidateGender);

                    // Try and match on a known nickname
                    if (options.AllowNicknames && allowFirstNameMatch && !string.IsNullOrEmpty(inputFirstName) && !string.IsNullOrEmpty(candidateFirstName) && AreKnownNicknames(inputFirstName, candidateFirstName))
                    {
                        // A nickname match costs 5 points and returns at once, so the final title
                        // rule never applies to it: surname 100 becomes 95.
                        results.Score -= 5;
                        results.Level = MatchLevel.Forename;
                        results.Nickname = true;
                        return results;
                    }

                    if (subInputFirst == subCandidateFirst)
                    {
                        bool allowSurnameMatch;
                        string inputTitle, candidateTitle;
                        
                        // With exact titles required, a blank title on either side passes, but
                        // genders must also agree; otherwise consistent genders suffice, or
                        // identical first names longer than three characters pass even with
                        // conflicting genders.
                        if (options.RequireExactTitleMatch)
                        {
                            inputTitle = input.Title.NormalizeString();
                            candidateTitle = candidate.Title.NormalizeString();
                            if (string.IsNullOrEmpty(inputTitle) || string.IsNullOrEmpty(candidateTitle))
                                allowSurnameMatch = true;
                            else
                                allowSurnameMatch = inputTitle == candidateTitle;

                            allowSurnameMatch = allowSurnameMatch && allowFirstNameMatch;
                        }
                        else
                            allowSurnameMatch = allowFirstNameMatch || (inputFirstName == candidateFirstName && minLength > 3);

                        if (allowSurnameMatch)
                        {
                            // Each leading initial that agrees adds 2 and sets level Initial,
                            // stopping at the first mismatch: "J" against "JL" compares one letter
                            // and adds 2.
                            var inputInitials = input.Initials;
                            var candidateInitials = candidate.Initials;
                            minLength = Math.Min(inputInitials.Length, candidateInitials.Length);
                            for (var letter = 0; letter < minLength; ++letter)
                            {
                                if (inputInitials[letter] != candidateInitials[letter])
                                    break;

                                results.Level = MatchLevel.Initial;
                                results.Score += 2;
                            }

                            // Still at Surname with exactly one forename blank: a match that also
                            // relied on a blank surname is dropped to None with score 0, otherwise
                            // the level becomes the greater of the two names' own Level values and
                            // 20 points are taken off.
                            if (results.Level == MatchLevel.Surname && (input.IsForenameBlank() ^ candidate.IsForenameBlank()) && options.AllowBlankForenameToMatch)
                            {
                                if (results.BlankSurname)
                                {
                                    results.Score = 0;
                                    results.Level = MatchLevel.None;
                                }
                                else
                                {
                                    results.Level = (MatchLevel)Math.Max((int)input.Level, (int)candidate.Level);
                                    results.Score -= 20;
                                }
                            }

                            // The same rule for both names having no forename tokens, except the
                            // level is raised to at least Initial.
                            if (results.Level == MatchLevel.Surname && string.IsNullOrEmpty(inputInitials) && string.IsNullOrEmpty(candidateInitials) && options.AllowAllBlankForenameToMatch)
                            {
                                if (results.BlankSurname)
                                {
                                    results.Score = 0;
                                    results.Level = MatchLevel.None;
                                }
                                else
                                {
                                    results.Level = (MatchLevel)Math.Max((int)input.Level, (int)candidate.Level);
                                    if (results.Level < MatchLevel.Initial)
                                        results.Level = MatchLevel.Initial;

                                    results.Score -= 20;
                                }
                            }
                        }
                    }
                }
            }

            // When enabled, a match left at bare Surname level drops to None with score 0 unless
            // the raw titles are equal ignoring case and at least one forename is empty.
            if (results.Level == MatchLevel.Surname && options.ForceStrongSurnameLevelMatchWithTitle)
            {
                if (!string.Equals(input.Title, candidate.Title, StringComparison.InvariantCultureIgnoreCase)
                    || input.Forename.Length > 0 && candidate.Forename.Length > 0)
                {
                    results.Level = MatchLevel.None;
                    results.Score = 0;
                }
            }

            return results;
        }

        /// <summary>
        /// Returns true when a blank-name option has settled the result and scoring must stop; a
        /// name is blank when title, forename, middle name and surname are all null or empty.
        /// </summary>
        private static bool CheckBlankNameOptions(IName input, IName candidate, NameScorerOptions options, NameScorerResults results)
        {
            if (options.AllowBlankNameToMatch)
            {
                // AllowBlankNameToMatch covers exactly one blank name; two blank names fall
                // through to AllowAllBlankNameToMatch below.
                if (input.IsBlank() || candidate.IsBlank())
                {
                    if (input.IsBlank() != candidate.IsBlank())
                    {
                        results.Score = 50;
                        results.Level = MatchLevel.Forename;

                        return true;
                    }
                }
            }
            if (options.AllowAllBlankNameToMatch && input.IsBlank() && candidate.IsBlank())
            {
                results.Score = 50;
                results.Level = MatchLevel.Forename;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each line is uppercased and split on commas, the first entry being the main name and the
        /// rest its nicknames; reading stops at the first empty line or end of stream.
        /// "ROBERT,BOB,ROB" adds pairs "BOB,ROBERT" and "ROB,ROBERT", maps ROBERT to BOB and ROB,
        /// and maps BOB and ROB each to ROBERT, but never pairs BOB with ROB.
        /// </summary>
        private static HashSet<string> LoadNicknames(out IDictionary<string, string[]> fullNicknameDictionary)
        {
            var nicknames = new HashSet<string>();
            var nicknameDictionary = new Dictionary<string, HashSet<string>>();

            using (var stream = LoadResource("Nicknames"))
            using (var reader = new StreamReader(stream))
            {
                while (true)
                {
                    var line = reader.ReadLine()?.ToUpperInvariant();
                    if (string.IsNullOrEmpty(line))
                        break;
                    var nicknamesSplit = line.Split(new[] { ',' });

                    for (var a = 1; a < nicknamesSplit.Length; ++a)
                    {
                        if (string.Compare(nicknamesSplit[a], nicknamesSplit[0], StringComparison.Ordinal) > 0)
                            nicknames.Add(nicknamesSplit[0] + "," + nicknamesSplit[a]);
                        else
                            nicknames.Add(nicknamesSplit[a] + "," + nicknamesSplit[0]);

                        AddNickname(nicknameDictionary, nicknamesSplit[0], nicknamesSplit[a]);
                        AddNickname(nicknameDictionary, nicknamesSplit[a], nicknamesSplit[0]);
                    }
                }
            }

            // The dictionary ignores case for GetNicknames, while the pair set keeps the
            // uppercased keys and compares them case-sensitively.
            fullNicknameDictionary = nicknameDictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
            return nicknames;
        }
        /// <summary>
        /// Creates the set for a name on first sight; repeated nicknames collapse.
        /// </summary>
        private static void AddNickname(Dictionary<string, HashSet<string>> fullNicknameList, string name, string nickname)
        {
            HashSet<string> nicknames;
            if (!fullNicknameList.TryGetValue(name, out nicknames))
            {
                nicknames = new HashSet<string>();
                fullNicknameList.Add(name, nicknames);
            }

            nicknames.Add(nickname);
        }

        /// <summary>
        /// An unknown name gives an empty array.
        /// </summary>
        public static IEnumerable<string> GetNicknames(string name)
        {
            string[] nicknames;
            return FullNicknameList.TryGetValue(name, out nicknames) ? nicknames : new string[0];
        }

        private static Stream LoadResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Resources are named under Vellavia.Utilities.Person.Resources with a .txt suffix; a
            // missing one returns null.
            return assembly.GetManifestResourceStream("Vellavia.Utilities.Person.Resources." + name + ".txt");
        }

        /// <summary>
        /// Lines are kept verbatim, not uppercased, and reading stops at the first empty line or
        /// end of stream.
        /// </summary>
        private static HashSet<string> LoadBlacklist(string resource)
        {
            var retVal = new HashSet<string>();

            using (var stream = LoadResource(resource))
            using (var reader = new StreamReader(stream))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        break;

                    retVal.Add(line);
                }
            }

            return retVal;
        }
        private static bool IsBlacklistMatch(string name1, string name2, HashSet<string> blacklist)
        {
            // Builds the same ordered key as the resource entries: "SMITH" and "JONES" both give
            // "JONES,SMITH".
            var checkString = string.Compare(name1, name2, StringComparison.Ordinal) > 0 ? name2 + "," + name1 : name1 + "," + name2;
            return blacklist.Contains(checkString);
        }

        private static bool AreKnownNicknames(string name1, string name2)
        {
            var checkString = string.Compare(name1, name2, StringComparison.Ordinal) > 0 ? name2 + "," + name1 : name1 + "," + name2;
            return Nicknames.Contains(checkString);
        }

        /// <summary>
        /// Only male against female conflicts; unknown on either side is always consistent.
        /// </summary>
        private static bool GendersAreConsistent(PossibleGender inputGender, PossibleGender candidateGender)
        {
            switch (inputGender)
            {
                case PossibleGender.Male:
                    return candidateGender != PossibleGender.Female;
                case PossibleGender.Female:
                    return candidateGender != PossibleGender.Male;
                default:
                    return true;
            }
        }
    }
}
