/*
 * Merge rule over several SourceFields, with an integer Priority that defaults to 0.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class MultiFieldMode : MergeRule
    {
        public string[] SourceFields { get; set; }

        public int Priority { get; set; }
    }
}
