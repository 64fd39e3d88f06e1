/*
 * Implements a fuzzy first-and-last-name de-duplication rule. GetCandidateFilter builds and stores
 * the master's normalized name from the base attributes. It returns the helper's contradiction
 * filter or its satisfied filter depending on whether that name reaches MatchLevel, so the query
 * is never narrowed by name. IsMatch then scores each candidate's name against the stored master
 * name and therefore must follow GetCandidateFilter.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.Utilities.Person;
using Vellavia.Utilities.Person.Model;
using Vellavia.Utilities;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    class FuzzyName : Model.Rules.DeDupeRules.FuzzyName, IDeDupeRuleImplementation
    {
        /// <summary>
        /// Shared by all instances and all scoring calls; it enables nickname handling and the
        /// blacklist.
        /// </summary>
        private static readonly NameScorerOptions _options = new NameScorerOptions
        {
            AllowNicknames = true,
            UseBlacklist = true
        };

        /// <summary>
        /// Set by GetCandidateFilter and read by IsMatch for the same master record.
        /// </summary>
        private IName _masterName;

        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return new string[]
            {
                BaseFirstNameAttribute,
                BaseLastNameAttribute
            };
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string logicalName)
        {
            return new string[]
            {
                MatchingFirstNameAttribute,
                MatchingLastNameAttribute
            };
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // Each matching attribute falls back to its base counterpart when empty, the same
            // choice CreateName makes for candidates.
            columnset = new[]
            {
                string.IsNullOrEmpty(MatchingFirstNameAttribute) ? BaseFirstNameAttribute : MatchingFirstNameAttribute,
                string.IsNullOrEmpty(MatchingLastNameAttribute) ? BaseLastNameAttribute : MatchingLastNameAttribute
            };
            _masterName = CreateName(masterRecord, false);
            // A master name whose Level is below MatchLevel gets the contradiction filter;
            // otherwise every candidate is passed on to IsMatch.
            return _masterName.Level < MatchLevel ? 
                    DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName) :
                    DeDupeRuleHelpers.CreateSatisfiedFilter(metadataCache, targetEntityName);
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            var result = NameScorer.ScoreNames(_masterName, CreateName(candidateRecord, true), _options);
            // Reaching MatchLevel exactly counts as a match.
            return result.Level >= MatchLevel;
        }

        private IName CreateName(Entity entity, bool candidate)
        {
            // Master names always use the base attributes, while candidates use the matching
            // attributes and fall back to the base ones when those are empty. Title, middle name
            // and suffix stay empty, and missing values become empty strings before Normalize.
            var firstNameAttribute = candidate ? (string.IsNullOrEmpty(MatchingFirstNameAttribute) ? BaseFirstNameAttribute : MatchingFirstNameAttribute) : BaseFirstNameAttribute;
            var lastNameAttribute = candidate ? (string.IsNullOrEmpty(MatchingLastNameAttribute) ? BaseLastNameAttribute : MatchingLastNameAttribute) : BaseLastNameAttribute;

            var title = string.Empty;
            var first = entity.GetAttributeValue<string>(firstNameAttribute) ?? "";
            var middle = string.Empty;
            var last = entity.GetAttributeValue<string>(lastNameAttribute) ?? "";
            var suffix = string.Empty;

            var nameToReturn = new Name(title, first, middle, last, suffix);

            nameToReturn.Normalize();

            return nameToReturn;
        }

    }
}
