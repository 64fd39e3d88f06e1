/*
 * Provides a merge attribute for properties typed as HashSet<> or a subclass of it, whose rule
 * unions the sets of all candidates into one new set. The rule type is worked out lazily: the
 * property type is walked up its base types to the HashSet<> definition, its element type is
 * taken, and the nested generic rule is built with the mergeable type. The rule puts every
 * candidate in one group, accepts any non-empty grouping, and unions each non-null set it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vellavia.Utilities.Merge;

namespace Vellavia.Utilities.Merge
{
    [ComVisible(true)]
    public class UnionHashSetMergeAttribute : MergeAttribute
    {
        private readonly Lazy<Type> _mergeRuleType;

        public UnionHashSetMergeAttribute(int order, Type mergeableType) : base(order, mergeableType)
        {
            // Reflection runs on the first read of MergeRuleType, so a property of the wrong type
            // throws InvalidOperationException then, not when the attribute is built.
            _mergeRuleType = new Lazy<Type>(() =>
            {
                var type = GetProperty().PropertyType;
                // A property typed as a class deriving from HashSet<string> resolves here to
                // HashSet<string>, giving element type string.
                while (type != null && (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof (HashSet<>)))
                    type = type.BaseType;

                if (type == null)
                    throw new InvalidOperationException("UnionHashSetMergeAttribute can only be applied to properties of type HashSet<>");

                var elementType = type.GetGenericArguments()[0];

                return typeof (UnionHashSetMergeRule<,>).MakeGenericType(MergeableType, elementType);
            });
        }

        protected override Type MergeRuleType
        {
            get { return _mergeRuleType.Value; }
        }

        private class UnionHashSetMergeRule<TInput, TElement> : MergeRule<TInput>
        {
            public UnionHashSetMergeRule(MergeAttribute attr) : base(attr)
            {
            }

            protected override IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates)
            {
                // One shared key object places every candidate in a single group.
                var groupKey = new object();
                return candidates.GroupBy(c => groupKey);
            }

            protected override bool IsValid(IGrouping<object, TInput>[] orderedGroups)
            {
                // No candidates means no groups, so the rule does not apply.
                return orderedGroups.Length > 0;
            }

            protected override object GetMergedValue(IGrouping<object, TInput> candidates)
            {
                var values = new HashSet<TElement>();

                foreach (var candidate in candidates)
                {
                    // Null sets are skipped, and values repeated across candidates collapse in the
                    // union.
                    var value = (IEnumerable<TElement>) Attribute.GetPropertyValue(candidate);

                    if (value != null)
                        values.UnionWith(value);
                }

                return values;
            }
        }
    }
}
