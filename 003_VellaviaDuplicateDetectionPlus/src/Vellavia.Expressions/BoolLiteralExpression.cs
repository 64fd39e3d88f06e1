/*
 * Literal true/false node that always reports bool as its type and evaluates to the stored Value
 * without using the environment.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class BoolLiteralExpression: Expression, ILiteralExpression
	{
		/// <summary />
		public BoolLiteralExpression() { }
		/// <summary />
		public BoolLiteralExpression(bool value)
		{
			Value = value;
		}

		/// <summary />
		public object Value { get; set; }

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return typeof (bool);
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			return Value;
		}

		/// <summary />
		public override string ToString()
		{
			// Uses bool's own formatting, which gives "True" or "False". With the parameterless
			// constructor, Value stays null until it is set.
			return Value.ToString();
		}
		
		/// <summary />
		public override object Clone()
		{
			var result = (BoolLiteralExpression) base.Clone();
			result.Value = Value;
			return result;
		}
	}
}
