/*
 * Orders items by a list of sort terms: each item is mapped to an expression environment, each
 * term's expression is evaluated against both environments, and the first term whose values differ
 * decides.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class SortComparer<T> : IComparer<T>
    {
        private readonly ISorts _sorts;
        private readonly Func<T, IExpressionEnvironment> _environmentSelector;

        public SortComparer(ISorts sorts, Func<T, IExpressionEnvironment> environmentSelector)
        {
            _sorts = sorts;
            _environmentSelector = environmentSelector;
        }

        public int Compare(T x, T y)
        {
            var lhsEnvironment = _environmentSelector(x);
            var rhsEnvironment = _environmentSelector(y);

            int result = 0;

            // With no sort list, every pair compares equal and 0 is returned.
            if (_sorts != null)
            {
                foreach (var sort in _sorts)
                {
                    // Values must implement IComparable or the cast throws; null results are
                    // allowed and handled below.
                    var ix = (IComparable)sort.Expression.Evaluate(lhsEnvironment);
                    var iy = (IComparable)sort.Expression.Evaluate(rhsEnvironment);

                    if (ix == null && iy == null)
                    {
                        result = 0;
                    }
                    else if (ix == null)
                    {
                        // A null sorts before any value; after the descending flip below, it sorts
                        // after.
                        result = -1;
                    }
                    else if (iy == null)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = ix.CompareTo(iy);
                    }

                    // Descending negates the result: comparing 3 with 5 gives a negative number,
                    // which becomes positive, so 5 comes first.
                    if (sort.Direction == System.ComponentModel.ListSortDirection.Descending)
                    {
                        result = -result;
                    }

                    if (result != 0)
                        break;
                }
            }

            return result;
        }
    }
}
