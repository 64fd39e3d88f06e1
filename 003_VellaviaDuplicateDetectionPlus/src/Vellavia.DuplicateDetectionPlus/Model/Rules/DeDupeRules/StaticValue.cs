/*
 * Rule with base and matching field names, a fixed FieldValue string and an Invert flag that
 * defaults to false.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class StaticValue : DeDupePlusRule
    {
        public string BaseFieldName { get; set; }

        public string MatchingFieldName { get; set; }

        public string FieldValue { get; set; }

        public bool Invert { get; set; }
    }
}
