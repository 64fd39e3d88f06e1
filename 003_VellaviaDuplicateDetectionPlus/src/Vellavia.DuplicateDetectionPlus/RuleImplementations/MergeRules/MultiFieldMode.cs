/*
 * Pools the values of several fields across all candidate records, counts each distinct non-blank
 * value, and returns the one ranked at Priority, counting from 1 by descending frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;
using Vellavia.Expressions;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class MultiFieldMode : Model.Rules.MergeRules.MultiFieldMode, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            // A field missing from any record throws rather than counting as empty.
            var grouped = records
                .SelectMany(r => SourceFields.Select(f =>
                {
                    if (!r.Fields.TryGetValue(f, out object o))
                    {
                        throw new InvalidOperationException("Field '" + f + "' does not exist in source table");
                    }

                    return o;
                }))
                .Where(value => value != null && !(value is string && string.IsNullOrEmpty((string)value)))
                .GroupBy(value => value, value => value)
                .OrderByDescending(g => g.Count())
                .ToList();

            int i = 0;
            foreach (var g in grouped)
            {
                i++;

                // With fields a and b over records {x, y}, {x, null}, {z, x}, the counts are x 3,
                // y 1, z 1: Priority 1 gives x, 2 gives y, and 4 or anything below 1 gives null;
                // equal counts keep first-seen order.
                if (i == Priority)
                    return g.Key;
            }

            return null;
        }

        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            for (var i = 0; i < SourceFields.Length; i++)
            {
                if (fieldMappings.TryGetValue(SourceFields[i], out var newFieldName))
                    SourceFields[i] = newFieldName;
            }
        }
    }
}
