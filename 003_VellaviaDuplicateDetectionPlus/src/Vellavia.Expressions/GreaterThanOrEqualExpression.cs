namespace Vellavia.Expressions
{
    /// <summary>
    /// A binary greater-than or equal expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class GreaterThanOrEqualExpression : ComparisonExpression, Model.IGreaterThanOrEqualExpression
    {
        /// <summary>
        /// Creates a new instance of the <see cref="GreaterThanOrEqualExpression"/> class.
        /// </summary>
        public GreaterThanOrEqualExpression()
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="GreaterThanOrEqualExpression"/> class.
        /// </summary>
        /// <param name="lhs">The left-hand value of the expression.</param>
        /// <param name="rhs">The right-hand value of the expression.</param>
        public GreaterThanOrEqualExpression(Model.IExpression lhs, Model.IExpression rhs)
            : base(lhs, rhs)
        {
        }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator
        {
            // This is the text used when the expression is formatted.
            get { return ">="; }
        }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod
        {
            // op_GreaterThanOrEqual is the metadata name C# gives a user-defined >= operator.
            get { return "op_GreaterThanOrEqual"; }
        }

        /// <summary>
        /// Checks to see if the first value is greater than or equal to the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than or equal to the value y; otherwise, false.</returns>
        public static bool Invoke(int x, int y)
        {
            // Equal values give true. Both operands are compared in the overload's own type.
            return x >= y;
        }

        /// <summary>
        /// Checks to see if the first value is greater than or equal to the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than or equal to the value y; otherwise, false.</returns>
        public static bool Invoke(uint x, uint y)
        {
            // Unsigned ordering applies here, so 4294967295u >= 1u is true even though the same
            // bits read as int are -1.
            return x >= y;
        }

        /// <summary>
        /// Checks to see if the first value is greater than or equal to the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than or equal to the value y; otherwise, false.</returns>
        public static bool Invoke(long x, long y)
        {
            return x >= y;
        }

        /// <summary>
        /// Checks to see if the first value is greater than or equal to the second value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>True if the value x is greater than or equal to the value y; otherwise, false.</returns>
        public static bool Invoke(ulong x, ulong y)
        {
            // Unsigned ordering, as with uint. There are no mixed-type overloads, so int against
            // ulong must be converted before it gets here.
            return x >= y;
        }
    }
}
