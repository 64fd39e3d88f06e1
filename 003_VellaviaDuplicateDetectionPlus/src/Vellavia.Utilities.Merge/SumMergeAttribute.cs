/*
 * A merge attribute whose rule puts every candidate into one group and returns the total of their
 * int property values. With no candidates there is no group, so Merge yields null and the caller
 * tries the next attribute.
 */
namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies a merge rule that takes the sum of all merge candidates.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SumMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public SumMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // The generic rule is closed over MergeableType the first time MergeRuleType is read.
            _mergeRuleType = new Lazy<Type>(() => typeof(SumMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        private class SumMergeRule<TInput> : MergeRule<TInput>
        {
            public SumMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // One shared key object puts all candidates into one group.
                var groupKey = new object();
                return candidates.GroupBy(c => groupKey);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Unlike the base rule, a group of any size is accepted.
                return orderedGroups.Length > 0;
            }

            /// <inheritdoc />
            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                // Each value must be a boxed int, or the cast throws. Values 2, 3 and 5 give 10,
                // and a total beyond the int range throws an OverflowException.
                return candidates.Sum(candidate => (int)Attribute.GetPropertyValue(candidate));
            }
        }
    }
}
