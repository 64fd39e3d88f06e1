/*
 * Merge rule subtype configured only by a SourceField name.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class Union : MergeRule
    {
        public string SourceField { get; set; }
    }
}
