namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies a merge rule that takes the most popular value of all merge candidates.
    /// </summary>
    /// <example>
    /// [MostPopularMerge(3, typeof(ThirdPartyAddress), From = "AddressLine1", IncludeNullOrEmpty = true)]
    /// </example>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MostPopularMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public MostPopularMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // Built lazily because MergeableType can be reassigned after construction.
            _mergeRuleType = new Lazy<Type>(() => typeof(MostPopularMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether null or empty (in the case of a string property)
        /// values are included.
        /// </summary>
        public bool IncludeNullOrEmpty { get; set; }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        private class MostPopularMergeRule<TInput> : MergeRule<TInput>
        {
            public MostPopularMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                var include = ((MostPopularMergeAttribute)Attribute).IncludeNullOrEmpty;
                // Groups by property value, largest group first. With IncludeNullOrEmpty set, null
                // can form a group and win.
                return candidates
                    .Where(c => include || IsNotEmpty(c))
                    .GroupBy(c => Attribute.GetPropertyValue(c))
                    .OrderByDescending(g => g.Count());
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Only the top two groups are compared. Counts 3, 2, 2 pass, but counts 3, 3, 1
                // fail, so a tie for first place yields no value.
                if (orderedGroups.Length == 0) return false;

                // A single distinct value wins even if only one candidate has it.
                if (orderedGroups.Count() == 1) return true;

                // Don't allow a tie-break
                if (orderedGroups.First().Count() > orderedGroups.Skip(1).First().Count()) return true;

                return false;
            }

            /// <inheritdoc />
            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                // Returns the shared value, not a candidate. A winning null makes Merger move on
                // to its next attribute.
                return candidates.Key;
            }
        }
    }
}
