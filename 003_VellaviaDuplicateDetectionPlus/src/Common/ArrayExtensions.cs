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
            return values.Contains(value);
        }

        /// <summary>Runs the action on each item now, and returns the items.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            var items = source.ToArray();
            foreach (var item in items)
            {
                action(item);
            }

            return items;
        }
    }
}
