/*
 * Sorts an in-memory sequence by an ISorts list, evaluating sort expressions against an expression
 * environment per item; by default that is an ObjectExpressionEnvironment over the object.
 */
namespace Vellavia.Query.Engine
{
	using Vellavia.Expressions;
	using Vellavia.Expressions.Model;
	using Vellavia.Query.Engine.Model;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public static class OrderByExtension
	{
		public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> enumerable, ISorts sorts)
		{
			return OrderBy(enumerable, sorts, (obj) => new ObjectExpressionEnvironment(obj));
		}

		public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> enumerable, ISorts sorts, Func<T, IExpressionEnvironment> environmentSelector)
		{
			if (sorts.Count == 0)
				return enumerable;

			var list = enumerable.ToList();
			// One environment per distinct item is built before sorting, so comparisons reuse it;
			// a null item fails as a dictionary key.
			var environments = list.Distinct().ToDictionary(item => item, environmentSelector);
			// List.Sort is unstable, so items that compare equal may change order.
			list.Sort(new SortComparer<T>(sorts, obj => environments[obj]));
			return list;
		}
	}
}
