/*
 * DateTime literal node that always reports DateTime as its type and evaluates to the stored
 * Value. The parameterless constructor starts at DateTime.MinValue.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class DateTimeLiteralExpression: Expression, ILiteralExpression
	{
		/// <summary />
		public DateTimeLiteralExpression() : this(DateTime.MinValue) { }
		/// <summary />
		public DateTimeLiteralExpression(DateTime value)
		{
			Value = value;
		}

		/// <summary />
		public object Value { get; set; }

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return typeof (DateTime);
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			return Value;
		}

		/// <summary />
		public override string ToString()
		{
			// The "s" sortable pattern gives yyyy-MM-ddTHH:mm:ss with no time zone, and the result
			// is wrapped in single quotes like a string literal.
			return "'" + ((DateTime)Value).ToString("s") + "'";
		}
		
		/// <summary />
		public override object Clone()
		{
			var result = (DateTimeLiteralExpression) base.Clone();
			result.Value = Value;
			return result;
		}
	}
}
