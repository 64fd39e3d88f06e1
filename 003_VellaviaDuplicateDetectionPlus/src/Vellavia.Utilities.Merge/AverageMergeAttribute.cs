/*
 * A merge attribute whose rule puts every candidate into a single group and returns the average of
 * their int property values. Merge returns null only when no candidates are left, which lets the
 * caller move on to the next attribute.
 */
namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies a merge rule that takes the average value of all merge candidates.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AverageMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public AverageMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // The generic rule is closed over MergeableType when first needed, so its TInput
            // matches the candidate type.
            _mergeRuleType = new Lazy<Type>(() => typeof(AverageMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        /// <summary>
        /// The rule is created by reflection, which passes the owning attribute to this
        /// constructor.
        /// </summary>
        private class AverageMergeRule<TInput> : MergeRule<TInput>
        {
            public AverageMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // All candidates share one key object, so they form a single group. Empty input
                // gives no groups.
                var groupKey = new object();
                return candidates.GroupBy(c => groupKey);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // This overrides the base check, which rejects a first group holding more than one
                // candidate.
                return orderedGroups.Length > 0;
            }

            /// <inheritdoc />
            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                // Each value must be a boxed int, because a null or another type makes the cast
                // throw. Values 2 and 3 average to 2.5, returned as a double.
                return candidates.Average(c => (int)Attribute.GetPropertyValue(c));
            }
        }
    }
}
