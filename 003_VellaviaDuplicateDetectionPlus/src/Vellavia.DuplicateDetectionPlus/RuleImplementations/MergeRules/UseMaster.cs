/*
 * Merges a field by keeping the value from the first record in the list. SwitchFieldNames may
 * remap SourceField to another attribute name before Merge runs.
 */
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class UseMaster : Model.Rules.MergeRules.UseMaster, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            // An empty list gives null, even when the first record's value is null.
            return !records.Any() ? null : records[0].Fields[SourceField];
        }

        /// <summary>When necessary, switch the field names</summary>
        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            string newFieldName;
            if (fieldMappings.TryGetValue(SourceField, out newFieldName))
                SourceField = newFieldName;
        }
    }
}
