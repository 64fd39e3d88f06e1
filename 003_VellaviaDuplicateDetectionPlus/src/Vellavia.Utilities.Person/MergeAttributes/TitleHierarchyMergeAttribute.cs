/*
 * Picks a merged title for a set of candidate records by ranking distinct non-empty title strings
 * against a fixed priority table. The attribute builds, on first use, a closed generic rule type
 * over its mergeable type. That rule groups candidates by the attributed property's string value,
 * drops null and empty keys, and orders the groups highest priority first. GetMergedValue yields a
 * group's key as the merged value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Utilities.Merge;

namespace Vellavia.Utilities.Person.MergeAttributes
{
    class TitleHierarchyMergeAttribute : MergeAttribute
    {
        public TitleHierarchyMergeAttribute(int order, Type mergeableType)
            : base(order, mergeableType)
        {
            // Lazy defers MakeGenericType until MergeRuleType is first read, then reuses the same
            // closed type for every later read.
            _mergeRuleType = new Lazy<Type>(() => typeof (TitleHierarchyMergeRule<>).MakeGenericType(MergeableType));
        }

        private readonly Lazy<Type> _mergeRuleType;
        protected override Type MergeRuleType
        {
            get { return _mergeRuleType.Value; }
        }

        private class TitleHierarchyMergeRule<TInput> : MergeRule<TInput>
        {
            private static readonly IDictionary<string, int> _titlePriorities;

            static TitleHierarchyMergeRule()
            {
                // Lookups ignore case, so "dr", "Dr" and "DR" all map to 5, ranking above "Doctor"
                // (4) and "Mrs" (3).
                _titlePriorities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                _titlePriorities["DOCTOR"] = 4;
                _titlePriorities["DR"] = 5;
                _titlePriorities["MR"] = 1;
                _titlePriorities["MS"] = 2;
                _titlePriorities["MRS"] = 3;
                _titlePriorities["MISS"] = 1;
                _titlePriorities["LADY"] = 4;
                _titlePriorities["REVEREND"] = 4;
                _titlePriorities["REV"] = 5;
                _titlePriorities["PROFESSOR"] = 4;
                _titlePriorities["PROF"] = 5;
                _titlePriorities["SIR"] = 5;
                _titlePriorities["SISTER"] = 1;
                _titlePriorities["SHEIK"] = 1;
                _titlePriorities["CAPTAIN"] = 5;
                _titlePriorities["LORD"] = 5;
                _titlePriorities["MAJOR"] = 5;
            }

            public TitleHierarchyMergeRule(MergeAttribute attr)
                : base(attr)
            {
            }

            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                return candidates
                    .GroupBy(c => (string) Attribute.GetPropertyValue(c))
                    .Where(g => !string.IsNullOrEmpty(g.Key))
                    .OrderByDescending(g => GetTitlePriority(g.Key));
            }

            private int GetTitlePriority(string key)
            {
                int priority;
                // On a miss, TryGetValue leaves priority at 0, so any title not in the table sorts
                // after every listed one.
                _titlePriorities.TryGetValue(key, out priority);
                return priority;
            }

            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // The array is empty when every candidate's title was null or empty.
                if (orderedGroups.Count() == 0)
                {
                    return false;
                }

                return true;
            }

            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                return candidates.Key;
            }
        }
    }
}
