/*
 * Merge rule settings for a SourceField with its sort expression, a group-by field, a filter
 * expression and a draw-conflicts flag.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class Mode : MergeRule
    {
        public string SourceField { get; set; }

        public string SourceFieldSortExpression { get; set; }

        public string GroupByField { get; set; }

        public string FilterExpression { get; set; }

        public bool AllowDrawConflicts { get; set; }
    }
}
