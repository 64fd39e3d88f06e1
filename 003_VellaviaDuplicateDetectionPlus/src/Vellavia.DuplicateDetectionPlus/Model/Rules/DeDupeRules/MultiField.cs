/*
 * Rule holding arrays of base and matching field names and an IgnoreEmailGenerics flag.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class MultiField : DeDupePlusRule
    {
        public string[] BaseFieldNames { get; set; }

        public string[] MatchingFieldNames { get; set; }

        public bool IgnoreEmailGenerics { get; set; }
    }
}
