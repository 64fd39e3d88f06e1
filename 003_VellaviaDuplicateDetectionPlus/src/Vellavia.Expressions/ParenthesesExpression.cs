/*
 * Wraps one child expression so it prints inside brackets; type checking and evaluation pass
 * straight through to the child via UnaryExpression.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public class ParenthesesExpression : UnaryExpression, IParenthesesExpression
	{
		public ParenthesesExpression()
			: base()
		{ }

		public ParenthesesExpression(IExpression child)
			: base(child)
		{ }

		public override string ToString()
		{
			return "(" + Child + ")";
		}

		public override string ToString(IExpressionFormatter formatter)
		{
			// A formatter that handles this runtime type replaces the default bracketing.
			if (formatter != null && formatter.Handles(GetType()))
				return formatter.Format(this);

			return "(" + Child.ToString(formatter) + ")";
		}
	}
}
