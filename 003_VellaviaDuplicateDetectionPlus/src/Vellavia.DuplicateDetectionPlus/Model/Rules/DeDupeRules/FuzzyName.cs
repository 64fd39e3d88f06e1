/*
 * Fuzzy name rule naming first and last name attributes on both the base and matching sides, with
 * a MatchLevel from the person model.
 */
using Vellavia.Utilities.Person.Model;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class FuzzyName : DeDupePlusRule
    {
        public string BaseFirstNameAttribute { get; set; }

        public string BaseLastNameAttribute { get; set; }

        public string MatchingFirstNameAttribute { get; set; }

        public string MatchingLastNameAttribute { get; set; }

        public MatchLevel MatchLevel { get; set; }
    }
}
