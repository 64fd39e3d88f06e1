/*
 * A merge attribute whose rule puts all candidates into one group and joins their string values,
 * in input order, with Separator. When there are no candidates, no group exists, validation fails
 * and Merge yields null. A null result lets the caller try the next attribute on the property.
 */
namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Applies a merge rule that combines all of the values into a string.
    /// </summary>
    /// <example>
    /// [CombineStringsMerge(1, typeof(ThirdPartyAddress))]
    /// </example>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CombineStringsMergeAttribute : MergeAttribute
    {
        /// <inheritdoc />
        public CombineStringsMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // The rule type is closed over MergeableType on first access, so the rule's TInput is
            // the candidate type.
            _mergeRuleType = new Lazy<Type>(() => typeof(CombineStringsMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <summary>
        /// Gets or sets the string that separates strings in the resulting merge.
        /// </summary>
        public string Separator { get; set; }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        /// <summary>
        /// Reflection creates this rule with the attribute, and the rule reads Separator back
        /// through that attribute.
        /// </summary>
        private class CombineStringsMergeRule<TInput> : MergeRule<TInput>
        {
            public CombineStringsMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // A single shared key puts every candidate into one group.
                var groupKey = new object();
                return candidates.GroupBy(c => groupKey);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Any group is accepted, even one with many candidates.
                return orderedGroups.Any();
            }

            /// <inheritdoc />
            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                // The separator goes before every value except the first. For "A", "B" and "C"
                // with ", " the result is "A, B, C". A null Separator or a null value appends
                // nothing.
                var result = new StringBuilder();
                var first = true;
                foreach (var candidate in candidates)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        result.Append(((CombineStringsMergeAttribute)Attribute).Separator);
                    }

                    // The cast requires the property to be a string, and any other type throws.
                    result.Append((string)Attribute.GetPropertyValue(candidate));
                }
                return result.ToString();
            }
        }
    }
}
