/*
 * Exact match settings for a base and a matching field; MinimumPrefixLength is nullable, so it can
 * be left unset, unlike the other options.
 */
using System.ComponentModel.DataAnnotations;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class ExactMatch : DeDupePlusRule
    {
        public string BaseFieldName { get; set; }

        public string MatchingFieldName { get; set; }

        public bool AllowBlankMatch { get; set; }

        public int MisspellingRate { get; set; }

        public int? MinimumPrefixLength { get; set; }

        public bool IgnoreEmailGenerics { get; set; }
    }
}
