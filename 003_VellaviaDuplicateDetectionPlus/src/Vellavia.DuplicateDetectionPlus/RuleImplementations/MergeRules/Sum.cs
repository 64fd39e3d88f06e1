/*
 * Merges a numeric field across duplicate records by adding together every record's non-null
 * value. SwitchFieldNames may first remap SourceField to another attribute name. Merge then reads
 * that field from each MergeCandidateRecord, skips nulls, and chooses the arithmetic from the
 * runtime type of the first non-null value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class Sum : Model.Rules.MergeRules.Sum, IMergeRuleImplementation
    {
        /// <summary>When necessary, switch the field names</summary>
        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            string newFieldName;
            // A name that is absent from the mapping leaves SourceField unchanged.
            if (fieldMappings.TryGetValue(SourceField, out newFieldName))
            {
                SourceField = newFieldName;
            }
        }

        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            if (records.Count == 0) return null;

            object result;
            // The field's presence is checked on the first record only.
            if (!records[0].Fields.TryGetValue(SourceField, out result))
                throw new ApplicationException($"Unknown field {SourceField}");

            var filtered = records.Where(r => r.Fields[SourceField] != null).ToArray();
            // If every value is null, the merge yields null rather than zero.
            if (filtered.Length == 0) return null;

            result = filtered[0].Fields[SourceField];
            // The first non-null value fixes the type, and each later value is cast to that same
            // type. Example: ints 3, null and 4 filter to [3, 4] and sum to 7.
            if (result is int)
            {
                var output = (int)result;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += (int)filtered[i].Fields[SourceField];
                }
                return output;
            }

            if (result is long)
            {
                var output = (long)result;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += (long)filtered[i].Fields[SourceField];
                }
                return output;
            }

            if (result is float)
            {
                var output = (float)result;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += (float)filtered[i].Fields[SourceField];
                }
                return output;
            }

            if (result is double)
            {
                var output = (double)result;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += (double)filtered[i].Fields[SourceField];
                }
                return output;
            }

            if (result is decimal)
            {
                var output = (decimal)result;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += (decimal)filtered[i].Fields[SourceField];
                }
                return output;
            }

            // Only the Value of each Money is added, and a new Money wraps the total, so 10.50 and
            // 2.25 give Money(12.75).
            if (result is Microsoft.Xrm.Sdk.Money)
            {
                var output = ((Microsoft.Xrm.Sdk.Money)result).Value;
                for (var i = 1; i < filtered.Length; ++i)
                {
                    output += ((Microsoft.Xrm.Sdk.Money)filtered[i].Fields[SourceField]).Value;
                }
                return new Microsoft.Xrm.Sdk.Money(output);
            }

            // Any other runtime type, such as a string, ends here with an exception.
            throw new ApplicationException($"Field {SourceField} is of type {result.GetType()}. Sum merge only supports {typeof(int)}, {typeof(long)}, {typeof(float)}, {typeof(double)} or {typeof(decimal)}");
        }
    }
}
