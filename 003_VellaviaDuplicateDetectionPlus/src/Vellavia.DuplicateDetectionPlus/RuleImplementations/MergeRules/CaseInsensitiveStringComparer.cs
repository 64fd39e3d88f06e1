/*
 * Equality comparer for merge-rule values, shared through a single instance because the
 * constructor is private. Two strings compare case-insensitively under the invariant culture. Two
 * OptionSetValue collections compare through GetSortedIds. All other pairs fall back to default
 * object equality.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    internal class CaseInsensitiveStringComparer : IEqualityComparer<object>
    {
        private static readonly StringComparer StringComparer = StringComparer.InvariantCultureIgnoreCase;
        private static readonly EqualityComparer<object> DefaultComparer = EqualityComparer<object>.Default;

        public static CaseInsensitiveStringComparer Instance { get; } = new CaseInsensitiveStringComparer();

        private CaseInsensitiveStringComparer() {}

        bool IEqualityComparer<object>.Equals(object x, object y)
        {
            // Both sides must be strings; a string paired with any other type falls through to
            // default equality.
            if (x is string xs && y is string ys)
            {
                return StringComparer.Equals(xs, ys);
            }

            var xd = x as DataCollection<OptionSetValue>;
            var yd = y as DataCollection<OptionSetValue>;
            if (xd != null && yd != null)
            {
                return xd.GetSortedIds() == yd.GetSortedIds();
            }

            return DefaultComparer.Equals(x, y);
        }

        /// <summary>
        /// Each branch hashes the same way its Equals branch compares, so values that compare equal
        /// also hash equal.
        /// </summary>
        int IEqualityComparer<object>.GetHashCode(object obj)
        {
            if (obj is string s)
            {
                return StringComparer.GetHashCode(s);
            }

            if (obj is DataCollection<OptionSetValue> d)
            {
                return d.GetSortedIds().GetHashCode();
            }

            return DefaultComparer.GetHashCode(obj);
        }
    }
}
