/*
 * Models the '/' operator. Its Invoke overloads cover the built-in numeric types, and any
 * op_Division operator on the operand types joins the candidates.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class DivideExpression: BinaryExpression, IDivideExpression
	{
		/// <summary />
		public DivideExpression()
		{
		}

		/// <summary />
		public DivideExpression(IExpression lhs, IExpression rhs) :
			base(lhs, rhs) { }

		/// <summary />
		protected override string Operator { get { return "/"; } }

		/// <summary />
		protected override string OperatorMethod { get { return "op_Division"; } }

		/// <summary />
		public static int Invoke(int x, int y)
		{
			// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A zero
			// divisor throws DivideByZeroException.
			return x / y;
		}

		/// <summary />
		public static uint Invoke(uint x, uint y)
		{
			return x / y;
		}

		/// <summary />
		public static long Invoke(long x, long y)
		{
			return x / y;
		}

		/// <summary />
		public static ulong Invoke(ulong x, ulong y)
		{
			return x / y;
		}

		/// <summary />
		public static float Invoke(float x, float y)
		{
			// Floating-point division by zero gives infinity or NaN instead of throwing.
			return x / y;
		}

		/// <summary />
		public static double Invoke(double x, double y)
		{
			return x / y;
		}
	}
}
