using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common
{
    [ComVisible(true)]
    public static class ArrayExtensions
    {
        /// <summary>Whether the value equals one of the values.</summary>
        public static bool In<T>(this T value, params T[] values)
        {
            // Compares with the default equality comparer, so null matches a null element.
            return values.Contains(value);
        }

        /// <summary>Whether the value equals none of the values.</summary>
        public static bool NotIn<T>(this T value, params T[] values)
        {
            return !values.Contains(value);
        }

        /// <summary>A new array: the items of the array and then the value.</summary>
        public static T[] Add<T>(this T[] array, T value)
        {
            // The array itself is left unchanged; each call copies all items.
            return array.Concat(new[] { value }).ToArray();
        }

        /// <summary>Whether the value equals one of the values: the plain static call (`using static`) of In.</summary>
        public static bool In(string value, params string[] values)
        {
            return values.Contains(value);
        }

        /// <summary>Whether the value equals none of the values: the plain static call (`using static`) of NotIn.</summary>
        public static bool NotIn(string value, params string[] values)
        {
            return !values.Contains(value);
        }

        /// <summary>Sorts the array in place, keeping the order of items that compare equal.</summary>
        public static void StableSort<T>(this T[] array, Comparison<T> comparison)
        {
            // OrderBy is stable where Array.Sort is not. The sorted copy is then written back into
            // the same array.
            var sorted = array.OrderBy(item => item, Comparer<T>.Create(comparison)).ToArray();
            sorted.CopyTo(array, 0);
        }

        /// <summary>Runs the action on each item now, and returns the items.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Materialising first makes the actions run at once rather than on enumeration. The
            // returned snapshot does not enumerate the source again.
            var items = source.ToArray();
            foreach (var item in items)
            {
                action(item);
            }

            return items;
        }
    }
}
