/*
 * Models the '=' operator with its own null rule. When either side is null, the result is true
 * only if both sides are null, so NULL = NULL is true, whereas comparison expressions give false.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class EqualityExpression: BinaryExpression, IEqualityExpression
	{
		/// <summary />
		public EqualityExpression() { }

		/// <summary />
		public EqualityExpression(IExpression lhs, IExpression rhs) :
			base(lhs, rhs) { }

		/// <summary />
		protected override string Operator { get { return "="; } }

		/// <summary />
		protected override string OperatorMethod { get { return "op_Equality"; } }

		/// <summary />
		public static bool Invoke(int x, int y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(uint x, uint y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(long x, long y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(ulong x, ulong y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(bool x, bool y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(object x, object y)
		{
			// Object operands use reference equality, because == on object does not call Equals.
			return x == y;
		}

		/// <summary />
		public static bool Invoke(Delegate x, Delegate y)
		{
			return x == y;
		}

		/// <summary />
		public static bool Invoke(Guid x, string y)
		{
			// Lets a Guid be compared with its text form. Guid.Parse throws FormatException when
			// the string is not a valid Guid.
			var yg = Guid.Parse(y);

			return x == yg;
		}

		/// <summary />
		public static bool Invoke(string x, Guid y)
		{
			var xg = Guid.Parse(x);

			return y == xg;
		}

		/// <summary />
		public override bool EvaluateWithLHSNull(object rhs, Type lhsType, Type rhsType, out object result)
		{
			// Runs only when the left side is null, so the result is true exactly when the right
			// side is null as well.
			result = rhs == null;
			return true;
		}

		/// <summary />
		public override bool EvaluateWithRHSNull(object lhs, Type lhsType, Type rhsType, out object result)
		{
			result = lhs == null;
			return true;
		}
	}
}
