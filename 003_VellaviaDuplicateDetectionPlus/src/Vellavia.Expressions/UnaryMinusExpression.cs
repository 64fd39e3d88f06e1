using Vellavia.Expressions.Model;
using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions
{
	/// <summary>
    /// Represents the '-' unary operator
	/// </summary>
	[ComVisible(true)]
	public class UnaryMinusExpression : UnaryExpression, IUnaryMinusExpression
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public UnaryMinusExpression()
			: base()
		{ }

		/// <summary>
		/// Constructor
		/// </summary>
		public UnaryMinusExpression(IExpression expression)
			: base(expression)
		{ }

		public override Type CheckTypes(IExpressionEnvironment env)
		{
			Type childType = base.CheckTypes(env);

			// Any primitive type except bool is accepted; non-primitive types are rejected.
			if (childType == typeof(bool) || !childType.IsPrimitive)
				throw new ExpressionTypeException(this, "- is not defined for operands of type '" + childType.Name + "'");

			return childType;
		}

		/// <summary>
		/// Evaluates the expression and returns the result
		/// </summary>
		public override object Evaluate(IExpressionEnvironment env)
		{
			// Negates through double and converts back to the operand's type, e.g. int 5 gives
			// -5.0 and then -5.
			return Convert.ChangeType(-(double)Convert.ChangeType(base.Evaluate(env), typeof(double)), CheckTypes(env));
		}

		public override string ToString()
		{
			return "-" + Child;
		}
	}
}
