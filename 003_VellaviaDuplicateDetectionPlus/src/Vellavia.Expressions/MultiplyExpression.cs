namespace Vellavia.Expressions
{
    /// <summary>
    /// A multiplication expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MultiplyExpression : BinaryExpression, Model.IMultiplyExpression
    {
        /// <summary>
        /// Creates an instance of the <see cref="MultiplyExpression"/> class.
        /// </summary>
        public MultiplyExpression() { }

        /// <summary>
        /// Creates an instance of the <see cref="MultiplyExpression"/> class.
        /// </summary>
        /// <param name="lhs">The left-hand value of the expression.</param>
        /// <param name="rhs">The right-hand value of the expression.</param>
        public MultiplyExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator { get { return "*"; } }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod { get { return "op_Multiply"; } }

        /// <summary>
        /// Multiplies the two integers together.
        /// </summary>
        /// <param name="x">The left-hand integer value.</param>
        /// <param name="y">The right-hand integer value.</param>
        /// <returns>The product of x and y.</returns>
        public static int Invoke(int x, int y) { return x * y; }

        /// <summary>
        /// Multiplies the two unsigned integers together.
        /// </summary>
        /// <param name="x">The left-hand unsigned integer value.</param>
        /// <param name="y">The right-hand unsigned integer value.</param>
        /// <returns>The product of x and y.</returns>
        public static uint Invoke(uint x, uint y) { return x * y; }

        /// <summary>
        /// Multiplies the two longs together.
        /// </summary>
        /// <param name="x">The left-hand long value.</param>
        /// <param name="y">The right-hand long value.</param>
        /// <returns>The product of x and y.</returns>
        public static long Invoke(long x, long y) { return x * y; }

        /// <summary>
        /// Multiplies the two unsigned longs together.
        /// </summary>
        /// <param name="x">The left-hand unsigned long value.</param>
        /// <param name="y">The right-hand unsigned long value.</param>
        /// <returns>The product of x and y.</returns>
        public static ulong Invoke(ulong x, ulong y) { return x * y; }

        /// <summary>
        /// Multiplies the two floats together.
        /// </summary>
        /// <param name="x">The left-hand float value.</param>
        /// <param name="y">The right-hand float value.</param>
        /// <returns>The product of x and y.</returns>
        public static float Invoke(float x, float y) { return x * y; }

        /// <summary>
        /// Multiplies the two doubles together.
        /// </summary>
        /// <param name="x">The left-hand double value.</param>
        /// <param name="y">The right-hand double value.</param>
        /// <returns>The product of x and y.</returns>
        public static double Invoke(double x, double y) { return x * y; }
    }
}
