/*
 * A merge attribute whose rule picks the longest non-empty distinct value among the candidates.
 * With EnsureConsistent set, every pair of values must agree on their shared prefix, or no result
 * is produced. Merge then returns null so the caller falls back to the next attribute.
 */
namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies a merge rule that takes the longest consistent string of all merge candidates.
    /// </summary>
    /// <example>
    /// [LongestStringMerge(1, typeof(ThirdPartyAddress), EnsureConsistent = true)]
    /// </example>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class LongestStringMergeAttribute : MergeAttribute
    {
        /// <summary>
        /// Optional flag which ensures each merge candidate is consistent with the candidate it is
        /// being compared to.
        /// </summary>
        public bool EnsureConsistent { get; set; }

        /// <inheritdoc />
        public LongestStringMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // The rule is closed over MergeableType on first access.
            _mergeRuleType = new Lazy<Type>(() => typeof(LongestStringMergeRule<>).MakeGenericType(MergeableType));
        }

        /// <inheritdoc />
        protected override Type MergeRuleType => _mergeRuleType.Value;

        private readonly Lazy<Type> _mergeRuleType;

        private class LongestStringMergeRule<TInput> : MergeRule<TInput>
        {
            public LongestStringMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            /// <inheritdoc />
            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // Two strings are consistent when the shorter one is a prefix of the longer. "Main
                // St" and "Main Street" agree, while "Main Rd" and "Main St" do not.
                Func<string, string, bool> isConsistent = (str1, str2) =>
                {
                    var len = Math.Min(str1.Length, str2.Length);
                    return str1.Substring(0, len) == str2.Substring(0, len);
                };

                var same = true;

                // This compares every pair of candidates, which costs quadratic time. Except also
                // drops candidates equal to c1. Convert.ToString turns null into an empty string,
                // which is consistent with anything.
                if (((LongestStringMergeAttribute)Attribute).EnsureConsistent)
                {
                    same = candidates.All(c1 =>
                                candidates.Except(new[] { c1 })
                                    .All(c2 => isConsistent(Convert.ToString(Attribute.GetPropertyValue(c1)),
                                              Convert.ToString(Attribute.GetPropertyValue(c2)))));
                }

                // When the values conflict, the filter removes every group, so IsValid fails. Null
                // and empty keys are dropped, and the rest are ordered by length. Equal lengths
                // keep their first-seen order. With "Main St", "Main Street" and "Main Street",
                // the first group is "Main Street".
                return candidates
                    .GroupBy(c => Attribute.GetPropertyValue(c))
                    .Where(g => same && g.Key != null && !(g.Key is string && string.IsNullOrEmpty((string)g.Key)))
                    .OrderByDescending(g => g.Key.ToString().Length);
            }

            /// <inheritdoc />
            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // Any remaining group is accepted, including one holding several equal candidates.
                return orderedGroups.Length != 0;
            }

            /// <inheritdoc />
            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                // The key is the value that all candidates in the group share.
                return candidates.Key;
            }
        }
    }
}
