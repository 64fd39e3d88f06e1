/*
 * Merge rule settings consisting solely of one SourceField name.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class UseMaster : MergeRule
    {
        public string SourceField { get; set; }
    }
}
