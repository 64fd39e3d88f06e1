namespace Vellavia.Expressions
{
    /// <summary>
    /// A binary greater-than expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class GreaterThanExpression : ComparisonExpression, Model.IGreaterThanExpression
    {
        /// <summary>
        /// Creates a new instance of the <see cref="GreaterThanExpression"/> class.
        /// </summary>
        public GreaterThanExpression() { }

        /// <summary>
        /// Creates a new instance of the <see cref="GreaterThanExpression"/> class.
        /// </summary>
        /// <param name="lhs">The left-hand value of the expression.</param>
        /// <param name="rhs">The right-hand value of the expression.</param>
        public GreaterThanExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator { get { return ">"; } }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod { get { return "op_GreaterThan"; } }

        /// <summary>
        /// Checks to see if the first value is greater than the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than the value y; otherwise, false.</returns>
        public static bool Invoke(int x, int y) { return x > y; }

        /// <summary>
        /// Checks to see if the first value is greater than the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than the value y; otherwise, false.</returns>
        public static bool Invoke(uint x, uint y) { return x > y; }

        /// <summary>
        /// Checks to see if the first value is greater than the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than the value y; otherwise, false.</returns>
        public static bool Invoke(long x, long y) { return x > y; }

        /// <summary>
        /// Checks to see if the first value is greater than the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than the value y; otherwise, false.</returns>
        public static bool Invoke(ulong x, ulong y) { return x > y; }
    }
}
