/*
 * Rule subtype holding just a base field name and a matching field name.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class NoConflict : DeDupePlusRule
    {
        public string BaseFieldName { get; set; }

        public string MatchingFieldName { get; set; }
    }
}
