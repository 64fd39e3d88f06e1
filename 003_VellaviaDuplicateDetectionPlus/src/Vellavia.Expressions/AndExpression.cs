/*
 * Logical AND over two boolean operands, using the shared binary evaluation path. OperatorMethod
 * is null, so only the Invoke overload is a candidate.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class AndExpression: BinaryExpression, IAndExpression
	{
		/// <summary />
		public AndExpression() { }

		/// <summary />
		public AndExpression(IExpression lhs, IExpression rhs):
			base (lhs, rhs)
		{
		}

		/// <summary />
		protected override string Operator { get { return "AND"; } }

		/// <summary />
		protected override string OperatorMethod { get { return null; } }

		/// <summary />
		public override bool ShortcutEvaluation(object lhs, out object result)
		{
			// A false left side decides the result on its own, so the right side is never
			// evaluated. A null left side does not take this shortcut.
			if (lhs != null && !(bool)lhs)
			{
				result = false;
				return true;
			}

			result = null;
			return false;
		}

		/// <summary />
		public static bool Invoke(bool lhs, bool rhs)
		{
			return lhs & rhs;
		}

		/// <summary/>
		public static IExpression Combine(IExpression lhs, IExpression rhs)
		{
			// Joins two conditions while tolerating nulls: Combine(null, b) returns b unchanged,
			// and only two non-null sides produce a new node.
			return lhs == null ? rhs :
				rhs == null ? lhs :
				new AndExpression(lhs, rhs);
		}
	}
}
