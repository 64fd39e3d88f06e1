namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies a merge rule that simply takes the result from the first valid merge candidate.
    /// Valid in this case means non-null or empty if the <see cref="IncludeNullOrEmpty"/> flag is false.
    /// </summary>
    /// <example>
    /// [TakeFirstMerge(1, typeof(ThirdPartyAddress), From = "AddressLine1")]
    /// [TakeFirstMerge(2, typeof(ThirdPartyAddress), From = "AddressLine1", IncludeNullOrEmpty = true)]
    /// [TakeFirstMerge(2, typeof(ThirdPartyAddress), From = "AddressLine1", Skip = 1, IncludeNullOrEmpty = true)]
    /// </example>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TakeFirstMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public TakeFirstMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // Deferred for the same reason as the other rules: MergeableType can be reassigned
            // after construction.
            _mergeRuleType = new Lazy<Type>(() => typeof(TakeFirstMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether null or empty values are to be included.
        /// </summary>
        public bool IncludeNullOrEmpty { get; set; }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        private class TakeFirstMergeRule<TInput> : MergeRule<TInput>
        {
            public TakeFirstMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // Each surviving candidate gets its own increasing key (0, 1, 2 in input order),
                // so every group holds one candidate and ordering by key keeps the input order.
                var n = 0;
                var include = ((TakeFirstMergeAttribute)Attribute).IncludeNullOrEmpty;
                var groups = candidates
                    .Where(c => include || IsNotEmpty(c))
                    .GroupBy(c => (object)n++);

                // Keys are boxed ints, compared through their IComparable implementation.
                return groups.OrderBy(g => g.Key);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Empty when there are no candidates or all of them were filtered out as empty.
                return orderedGroups.Length != 0;
            }
        }
    }
}
