/*
 * Returns the option values present in every candidate record's multi-select field, built as an
 * OptionSetValueCollection through reflection and given a list of OptionSetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xrm.Sdk;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    // ReSharper disable once InconsistentNaming
    class Intersect : Model.Rules.MergeRules.Intersect, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            HashSet<int> output = null;

            foreach (var record in records)
            {
                var osvc = (DataCollection<OptionSetValue>)record.Fields[SourceField];
                // A record with no collection makes the intersection empty, so the loop stops
                // early.
                if (osvc == null)
                {
                    output = new HashSet<int>();
                    break;
                }

                var values = osvc.Select(osv => osv.Value);
                if (output == null)
                    output = new HashSet<int>(values);
                else
                    output.IntersectWith(values);
            }

            // Records holding 1,2,3 then 2,3 then 3,4 leave just 3; with no records output stays
            // null and an empty collection is returned, which MergeField still takes as the
            // field's value because it is not null.
            var result = (output ?? new HashSet<int>()).Select(i => new OptionSetValue(i)).ToList();

            var type = typeof(OptionSetValue).Assembly.GetType("Microsoft.Xrm.Sdk.OptionSetValueCollection");
            return Activator.CreateInstance(type, new object[] { result });
        }

        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            if (fieldMappings.TryGetValue(SourceField, out var newFieldName))
                SourceField = newFieldName;
        }
    }
}
