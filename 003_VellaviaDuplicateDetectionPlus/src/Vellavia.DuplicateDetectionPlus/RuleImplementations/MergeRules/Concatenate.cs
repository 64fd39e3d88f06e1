/*
 * Builds a merged value by joining one text field from each candidate record with a delimiter,
 * optionally skipping blanks and repeated values and sorting before the join; SwitchFieldNames
 * retargets the source field when names are remapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    // ReSharper disable once InconsistentNaming
    class Concatenate : Model.Rules.MergeRules.Concatenate, IMergeRuleImplementation
    {
        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            var output = new List<string>();

            var consumeUnique = new HashSet<string>();

            foreach (var record in records)
            {
                var value = (string)record.Fields[SourceField];
                if (!IncludeBlanks && string.IsNullOrEmpty(value))
                    continue;
                // Repeats are matched exactly, case included; with values b, empty, a, b and
                // Unique, Sorted and no blanks set, the output is a and b joined by the delimiter.
                if (Unique && !consumeUnique.Add(value))
                    continue;

                output.Add(value);
            }

            if (Sorted)
                output.Sort();

            // An empty output gives an empty string, which MergeField.Merge turns into null so the
            // next rule is tried.
            return String.Join(Delimiter, output);
        }

        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            if (fieldMappings.TryGetValue(SourceField, out var newFieldName))
                SourceField = newFieldName;
        }
    }
}
