/*
 * Merge rule subtype whose only setting is SourceField.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class Intersect : MergeRule
    {
        public string SourceField { get; set; }
    }
}
