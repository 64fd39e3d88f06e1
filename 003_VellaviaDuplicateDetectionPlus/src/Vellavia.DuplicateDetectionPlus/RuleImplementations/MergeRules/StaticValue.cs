using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    /// <summary>
    /// A merge rule that returns a static value
    /// </summary>
    public class StaticValue : Model.Rules.MergeRules.StaticValue, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records) => Value;

        /// <summary>
        /// This rule reads no source field, so there is nothing to rename.
        /// </summary>
        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
        }
    }
}
