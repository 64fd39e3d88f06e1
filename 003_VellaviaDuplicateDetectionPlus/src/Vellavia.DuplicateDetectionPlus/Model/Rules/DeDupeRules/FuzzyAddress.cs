/*
 * Fuzzy address rule naming the base and matching first address line, with two flags that both
 * default to false.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class FuzzyAddress : DeDupePlusRule
    {
        public string BaseAddressLine1 { get; set; }

        public string MatchingAddressLine1 { get; set; }

        public bool AllowBlankAddressToMatch { get; set; }

        public bool AllowNonConflictingAddressToMatch { get; set; }
    }
}
