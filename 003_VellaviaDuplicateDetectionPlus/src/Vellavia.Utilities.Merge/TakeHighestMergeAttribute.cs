namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Reflection;

    /// <summary>
    /// Applies a merge rule that takes the value of the merge candidate with the highest sort key.
    /// </summary>
    /// <example>
    /// [TakeHighestMerge(1, typeof(ThirdPartyAddress), From = "AddressLine1", SortBy = "Buildingnumber")]
    /// [TakeHighestMerge(2, typeof(ThirdPartyAddress), From = "AddressLine1", SortBy = "Buildingnumber", Skip = 1)]
    /// </example>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TakeHighestMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public TakeHighestMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // The closed rule type is built on first use, since MergeableType can change after
            // construction.
            _mergeRuleType = new Lazy<Type>(() => typeof(TakeHighestMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <summary>
        /// Gets or sets the name of the property on the <see cref="MergeAttribute.MergeableType"/> that
        /// is used to take the highest value. If this is left empty then the <see cref="MergeAttribute.From"/>
        /// value is used.
        /// </summary>
        public string SortBy { get; set; }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        private PropertyInfo _sortProperty;
        private FastPropertyAccessor _sortPropertyAccessor;

        protected PropertyInfo GetSortProperty()
        {
            // With SortBy empty the value property itself is the sort key, so candidates are
            // ordered by the value they supply.
            if (string.IsNullOrEmpty(SortBy))
                return GetProperty();

            // Cached after the first lookup, so later changes to SortBy are not seen.
            if (_sortProperty == null)
                _sortProperty = MergeableType.GetProperty(SortBy);

            if (_sortProperty == null)
                throw new InvalidOperationException("Type " + MergeableType.Name + " does not have a Property " + SortBy);

            return _sortProperty;
        }

        protected object GetSortKey(object candidate)
        {
            // Built once and stays bound to whichever property GetSortProperty returned first.
            if (_sortPropertyAccessor == null)
                _sortPropertyAccessor = FastPropertyAccessor.GetPropertyAccessor(GetSortProperty());

            return _sortPropertyAccessor.GetValue(candidate);
        }

        private class TakeHighestMergeRule<TInput> : MergeRule<TInput>
        {
            public TakeHighestMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // Candidates with equal sort keys share one group. Keys are compared as objects,
                // so they must implement IComparable or the sort throws InvalidOperationException,
                // and null keys sort last. Unlike the other rules, nothing is filtered out as
                // empty here.
                return candidates
                    .GroupBy(c => ((TakeHighestMergeAttribute)Attribute).GetSortKey(c))
                    .OrderByDescending(g => g.Key);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Empty only when there are no candidates.
                return orderedGroups.Length != 0;
            }
        }
    }
}
