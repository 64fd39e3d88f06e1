/*
 * Returns every option value selected in any candidate record's multi-select field, building an
 * OptionSetValueCollection through reflection from a list of OptionSetValue.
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
    class Union : Model.Rules.MergeRules.Union, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            var output = new HashSet<int>();

            foreach (var record in records)
            {
                var osvc = (DataCollection<OptionSetValue>)record.Fields[SourceField];
                // A record with no collection adds nothing rather than emptying the result, unlike
                // Intersect.
                if (osvc == null)
                    continue;

                var values = osvc.Select(osv => osv.Value);
                output.UnionWith(values);
            }

            // Values 1,2 then none then 2,5 give 1, 2 and 5 once each; no records at all still
            // yields an empty collection, not null.
            var result = output.Select(i => new OptionSetValue(i)).ToList();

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
