namespace Vellavia.Query.Engine
{
	using Vellavia.Expressions.Model;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public static class WhereExtension
	{
		/// <summary>
		/// Keeps the items for which the filter, evaluated in each item's environment, is true (no filter keeps them all).
		/// </summary>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> enumerable, IExpression filter, Func<T, IExpressionEnvironment> environmentSelector)
		{
			if (filter == null)
				return enumerable;

			// An item is kept only when the filter yields true; false, null or a non-bool result
			// drops it. Evaluation is deferred until enumeration.
			return enumerable.Where(item => filter.Evaluate(environmentSelector(item)) as bool? == true);
		}
	}
}
