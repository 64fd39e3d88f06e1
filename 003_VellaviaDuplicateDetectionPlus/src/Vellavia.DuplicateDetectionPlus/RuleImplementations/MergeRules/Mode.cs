/*
 * Picks the most frequent value of a field among the candidate records that pass an optional
 * filter. Records are grouped case-insensitively on the group field, or on the source field when
 * none is set, and the largest group wins. A tie between top groups goes to the first group when
 * draws are allowed; otherwise the shared record list is narrowed to the tied records and null is
 * returned. Within the winner, the most common exact spelling is kept, and an optional sort picks
 * which record supplies the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine;
using Vellavia.Query.Engine.Model;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class Mode : Model.Rules.MergeRules.Mode, IMergeRuleImplementation
    {
        private IExpression _filter;
        private ISorts _sorts;
        private IDictionary<string, string> _fieldMappings;

        /// <summary>
        /// Strings compare under the invariant culture ignoring case and hash the same way, so Acme
        /// and ACME share a group; other values use default equality.
        /// </summary>
        class CaseInsensitiveStringComparer : IEqualityComparer<object>
        {
            private static readonly StringComparer StringComparer = StringComparer.InvariantCultureIgnoreCase;
            private static readonly EqualityComparer<object> DefaultComparer = EqualityComparer<object>.Default;

            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                if (x is string sx && y is string sy)
                    return StringComparer.Equals(sx, sy);
                return DefaultComparer.Equals(x, y);
            }

            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                if (obj is string s)
                    return StringComparer.GetHashCode(s);
                return DefaultComparer.GetHashCode(obj);
            }
        }

        #region Class Implementation

        /// <inheritdoc />
        public object Merge(List<MergeCandidateRecord> records)
        {
            if (_filter == null && !string.IsNullOrEmpty(FilterExpression))
            {
                _filter = ExpressionsParser.Parse(FilterExpression);

                if (_fieldMappings != null)
                    ExpressionsHelper.SwitchFieldNames(_filter, _fieldMappings);
            }

            if (!string.IsNullOrEmpty(SourceFieldSortExpression) && _sorts == null)
            {
                _sorts = QueriesParser.ParseSorts(SourceFieldSortExpression);
                if (_fieldMappings != null)
                    ExpressionsHelper.SwitchFieldNames(_sorts, _fieldMappings);
            }
            
            List<IGrouping<object, MergeCandidateRecord>> grouped;
            // The filter's result is cast straight to bool. Keys come from the group field, but
            // both returns below read the source field, so the two may differ.
            grouped = records
                .Where(r => _filter == null || (bool)_filter.Evaluate(r.ExpressionEnvironment))
                .GroupBy(
                    r => r.Fields[GroupByField ?? SourceField], 
                    r => r,
                    new CaseInsensitiveStringComparer()) // "groupBy" functions should be case insensitive (we're handling case insensitivity in comaprer above too - but different code paths)
                .OrderByDescending(g => g.Count())
                .ToList();

            IGrouping<object, MergeCandidateRecord> highestGroup = null;
            foreach (var group in grouped)
            {
                // Only the first two groups decide the outcome: a smaller second group ends the
                // loop, and an equal one is a draw. OrderByDescending keeps input order among
                // equal counts, so with draws allowed the group whose key appears first wins.
                if (highestGroup == null)
                    highestGroup = group;
                else if (highestGroup.Count() > group.Count())
                    break; // Short circuit - as the list is sorted in descending order, once the count drops, it will continue to drop (optimisation)
                else if (AllowDrawConflicts)
                    break;
                else
                {
                    // A draw between groups with the highest count
                    // Keep only the records of those groups and mark them as failed
                    records.Clear();
                    records.AddRange(
                        grouped
                            .Where(g => g.Count() == highestGroup.Count())
                            .SelectMany(g => g)
                    );
                    return null;
                }
            }
            
            // Case-sensitive
            if (highestGroup?.Key is string)
                highestGroup =
                    highestGroup
                        .GroupBy(r => r.Fields[GroupByField ?? SourceField])
                        .OrderByDescending(g => g.Count())
                        .First(); // Take the string with the highest case-sensitive count

            // With no group field and values Acme, ACME, Acme, Other, the three-record Acme group
            // wins, and the case-sensitive regrouping keeps the two Acme records; the sort then
            // chooses among them, and without one the first is used.
            if (_sorts != null && highestGroup != null)
                return highestGroup.OrderBy(_sorts, obj => obj.ExpressionEnvironment).First().Fields[SourceField];
            // An empty list, or a filter that removes every record, leaves no group and gives
            // null.
            return highestGroup?.First().Fields[SourceField];
        }

        public void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            if (fieldMappings.TryGetValue(SourceField, out var newFieldName))
                SourceField = newFieldName;

            if (GroupByField != null && fieldMappings.TryGetValue(GroupByField, out newFieldName))
                GroupByField = newFieldName;

            if (_fieldMappings == null)
                _fieldMappings = fieldMappings;
        }
        #endregion
    }
}
