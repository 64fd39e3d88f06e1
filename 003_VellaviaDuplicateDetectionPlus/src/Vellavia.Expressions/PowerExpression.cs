/*
 * Exponentiation written with ^, offered only for double operands through Math.Pow; OperatorMethod
 * is null, so no named operator method is supplied.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public class PowerExpression : BinaryExpression, IPowerExpression
	{
		public PowerExpression()
			: base()
		{ }

		public PowerExpression(IExpression lhs, IExpression rhs)
			: base(lhs, rhs)
		{ }

		protected override string Operator
		{
			get { return "^"; }
		}

		protected override string OperatorMethod
		{
			get { return null; }
		}

		public static double Invoke(double lhs, double rhs)
		{
			return Math.Pow(lhs, rhs);
		}
	}
}
