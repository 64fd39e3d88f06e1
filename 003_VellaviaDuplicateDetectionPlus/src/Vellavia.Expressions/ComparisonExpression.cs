/*
 * Base for comparison operators. A null on either side gives false before any Invoke overload
 * runs, so NULL compared with 5 is false whichever operator is used.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public abstract class ComparisonExpression: BinaryExpression
	{
		/// <summary />
		protected ComparisonExpression() { }
	
		/// <summary />
		protected ComparisonExpression(IExpression lhs, IExpression rhs) :
			base(lhs, rhs) { }

		/// <summary />
		public override bool EvaluateWithLHSNull(object rhs, Type lhsType, Type rhsType, out object result)
		{
			result = false;
			return true;
		}

		/// <summary />
		public override bool EvaluateWithRHSNull(object lhs, Type lhsType, Type rhsType, out object result)
		{
			result = false;
			return true;
		}
	}
}
