/*
 * String concatenation with '||'. Any op_Addition operator on the operand types is also a
 * candidate.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class ConcatExpression: BinaryExpression, IAddExpression
	{
		/// <summary />
		public ConcatExpression() { }
		
		/// <summary />
		public ConcatExpression(IExpression lhs, IExpression rhs) :
			base(lhs, rhs) { }

		/// <summary />
		protected override string Operator { get { return "||"; } }

		/// <summary />
		protected override string OperatorMethod { get { return "op_Addition"; } }

		/// <summary />
		public static string Invoke(string lhs, string rhs)
		{
			// The + operator treats a null operand as empty text, so null || "ab" yields "ab".
			return lhs + rhs;
		}
	}
}
