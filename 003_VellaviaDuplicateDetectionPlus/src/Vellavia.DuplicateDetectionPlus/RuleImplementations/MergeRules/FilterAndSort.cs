/*
 * Filters and orders the candidate records with parsed expressions, narrows the shared record list
 * to the survivors, and returns the source field of the top record unless a tie between differing
 * values must be reported as a conflict. The expressions are parsed on the first Merge and cached,
 * and the mappings stored by an earlier SwitchFieldNames call are applied to them only then.
 * Renaming must therefore happen before the first merge to reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;
using Vellavia.DuplicateDetectionPlus.RuleImplementations;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine;
using Vellavia.Query.Engine.Model;
using System.Collections;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class FilterAndSort : Model.Rules.MergeRules.FilterAndSort, IMergeRuleImplementation
    {
        private IExpression _filter;
        private ISorts _sorts;
        private IDictionary<string, string> _fieldMappings;

        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            if (!string.IsNullOrEmpty(FilterExpression) && _filter == null)
            {
                _filter = ExpressionsParser.Parse(FilterExpression);

                if (_fieldMappings != null)
                    ExpressionsHelper.SwitchFieldNames(_filter, _fieldMappings);
            }

            if (!string.IsNullOrEmpty(SortExpression) && _sorts == null)
            {
                _sorts = QueriesParser.ParseSorts(SortExpression);
                if (_fieldMappings != null)
                    ExpressionsHelper.SwitchFieldNames(_sorts, _fieldMappings);
            }

            if (_filter == null && _sorts == null)
                throw new InvalidOperationException("Either FilterExpression or SortExpression must be specified");
            
            IEnumerable<MergeCandidateRecord> rows = records;

            if (_filter != null)
                rows = rows.Where(_filter, obj => obj.ExpressionEnvironment);

            if (_sorts != null)
                rows = rows.OrderBy(_sorts, obj => obj.ExpressionEnvironment);

            var sortedRecords = rows.ToArray();

            // Replacing the list's contents is how later rules for the same field see only the
            // filtered, ordered records, since MergeField.Merge hands one copied list to each rule
            // in turn.
            records.Clear();
            records.AddRange(sortedRecords);

            // With no surviving records null is returned, and MergeField.Merge then moves on to
            // the next rule.
            if (sortedRecords.Length == 0)
                return null;
            
            var firstRecord = sortedRecords[0];
            if (!firstRecord.Fields.TryGetValue(SourceField, out var firstValue))
                throw new InvalidOperationException("Field missing from data set: " + SourceField);

            if (AllowDrawConflicts || sortedRecords.Length == 1)
                return firstValue;
            
            var comparer = new SortComparer<MergeCandidateRecord>(_sorts, obj => obj.ExpressionEnvironment);

            // Allow draws when all records have the same field value

            for (var c = 1; c < sortedRecords.Length; c++)
            {
                var value = sortedRecords[c].Fields[SourceField];
                if (object.Equals(firstValue, value))
                    continue;

                // Check that this sort value is the same as the first, since if it's not, the first value differs

                var comparisonResult = comparer.Compare(firstRecord, sortedRecords[c]);
                // Only the first record whose value differs from the top one is checked: with
                // values X, X, Y the third record is reached, and if its sort key equals the first
                // record's, X and Y share the top spot, so null reports the draw; otherwise X
                // wins.
                if (comparisonResult == 0)
                    return null;

                return firstValue;
            }
            
            return firstValue;
        }

        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            if (fieldMappings.TryGetValue(SourceField, out var newFieldName))
                SourceField = newFieldName;

            if (_fieldMappings == null)
                _fieldMappings = fieldMappings;
        }
    }
}
