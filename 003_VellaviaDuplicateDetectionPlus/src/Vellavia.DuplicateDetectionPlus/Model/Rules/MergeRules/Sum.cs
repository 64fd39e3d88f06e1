/*
 * Merge rule carrying just the name of its SourceField.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class Sum : MergeRule
    {
        public string SourceField { get; set; }
    }
}
