/*
 * Subtraction written with -. op_Subtraction is the CLR name for a user-defined subtraction
 * operator, and typed Invoke overloads cover int, uint, long, ulong, float and double.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public class SubtractExpression : BinaryExpression, ISubtractExpression
	{
		public SubtractExpression()
			: base()
		{ }

		public SubtractExpression(IExpression lhs, IExpression rhs)
			: base(lhs, rhs)
		{ }

		protected override string Operator
		{
			get { return "-"; }
		}

		protected override string OperatorMethod
		{
			get { return "op_Subtraction"; }
		}

		/// <summary>
		/// In an unchecked context the integer overloads wrap on overflow; for example, uint 1 - 2
		/// gives 4294967295.
		/// </summary>
		public static int Invoke(int x, int y) { return x - y; }
		public static uint Invoke(uint x, uint y) { return x - y; }
		public static long Invoke(long x, long y) { return x - y; }
		public static ulong Invoke(ulong x, ulong y) { return x - y; }
		public static float Invoke(float x, float y) { return x - y; }
		public static double Invoke(double x, double y) { return x - y; }
	}
}
