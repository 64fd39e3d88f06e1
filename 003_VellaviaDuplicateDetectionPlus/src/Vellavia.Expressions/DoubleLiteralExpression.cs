/*
 * Double literal node that is always typed as double, evaluates to the stored Value, and defaults
 * to zero.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class DoubleLiteralExpression: Expression, ILiteralExpression
	{
		/// <summary />
		public DoubleLiteralExpression() : this(0) { }
		/// <summary />
		public DoubleLiteralExpression(double value)
		{
			Value = value;
		}

		/// <summary />
		public object Value { get; set; }

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return typeof (double);
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			return Value;
		}

		/// <summary />
		public override string ToString()
		{
			// Invariant culture keeps '.' as the separator, and the pattern forces at least one
			// fractional digit so the text reads as a double. For example, 3 becomes "3.0" and 2.5
			// stays "2.5", with up to 28 decimals.
			return (
				(double)Value)
				.ToString("0.0###########################", System.Globalization.CultureInfo.InvariantCulture);
		}
	
		/// <summary />
		public override object Clone()
		{
			var result = (DoubleLiteralExpression) base.Clone();
			result.Value = Value;
			return result;
		}
	}
}
