/*
 * Merge rule settings that pair a SourceField with filter and sort expression strings and a
 * draw-conflicts flag.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class FilterAndSort : MergeRule
    {
        public string SourceField { get; set; }

        public string FilterExpression { get; set; }

        public string SortExpression { get; set; }

        public bool AllowDrawConflicts { get; set; }
    }
}
