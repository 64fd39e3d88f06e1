/*
 * Wraps another query formatter and forwards every call to it, except that parameter expressions
 * are written inline as literal text instead of being passed on. Handles claims parameter
 * expression types first, so callers that check Handles before Format send parameters here, and
 * Format(IExpression) turns their values into text.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

using Vellavia.Expressions;
using Vellavia.Expressions.Model;

using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine.Formatter
{
	[ComVisible(true)]
    public class ExplicitParameterFormatter : IQueryFormatter, IExpressionFormatter
	{
        private readonly IQueryFormatter _formatter;

		public ExplicitParameterFormatter(IQueryFormatter formatter)
		{
			_formatter = formatter;
		}

		public string Format(ISelectQuery query)
		{
			return _formatter.Format(query);
		}

		public string LastInsertField
		{
			get
			{
				return _formatter.LastInsertField;
			}
		}

		public string Identity
		{
			get
			{
				return _formatter.Identity;
			}
		}

		public bool Handles(Type type)
		{
			// Claims IParameterExpression and every type implementing it before asking the wrapped
			// formatter.
			if (typeof(IParameterExpression).IsAssignableFrom(type))
				return true;

			return _formatter.Handles(type);
		}

		public string Format(IExpression expression)
		{
			var param = expression as IParameterExpression;
			if (param == null)
				return ((IExpressionFormatter)_formatter).Format(expression);

			var value = param.Value;

			if (value == null)
				return "NULL";

			var s = value as string;
			if (s != null)
				return s.Literal().ToString();

			if (value is DateTime)
				return ((DateTime)value).Literal().ToString();

			// The invariant culture keeps output independent of machine settings, e.g. the double
			// 1.5 becomes "1.5", never "1,5".
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public virtual string EscapeObjectName(string name)
		{
			return _formatter.EscapeObjectName(name);
		}
	}
}
