namespace Vellavia.Expressions
{
    /// <summary>
    /// Represents a logical "OR" expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OrExpression : BinaryExpression, Model.IOrExpression
    {
        /// <summary>
        /// Creates a new instance of the <see cref="OrExpression"/> class.
        /// </summary>
        public OrExpression() { }

        /// <summary>
        /// Creates a new instance of the <see cref="OrExpression"/> class.
        /// </summary>
        /// <param name="lhs">The left-hand value of the expression.</param>
        /// <param name="rhs">The right-hand value of the expression.</param>
        public OrExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator { get { return "OR"; } }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod { get { return null; } }

        /// <summary>
        /// Evaluates the binary expression where the left-hand value is true, which indicates that logical OR will always result in true, regardless of the right-hand value.
        /// </summary>
        /// <param name="lhs">The left-hand value.</param>
        /// <param name="result">Receives the result of the expression.</param>
        /// <returns>True if shortcut evaluation is defined for the expression; otherwise, false.</returns>
        public override bool ShortcutEvaluation(object lhs, out object result)
        {
            // Only a true left value decides the result. Null or false returns false, so the right
            // side still gets evaluated. A non-null value that is not a bool makes the cast throw.
            if (lhs != null && (bool)lhs)
            {
                result = true;
                return true;
            }

            // The caller ignores result when false is returned; null only fills the out parameter.
            result = null;
            return false;
        }

        /// <summary>
        /// Performs the ORing of the two values.
        /// </summary>
        /// <param name="lhs">The left-hand value.</param>
        /// <param name="rhs">The right-hand value.</param>
        /// <returns>The result of the logical OR.</returns>
        public static bool Invoke(bool lhs, bool rhs) { return lhs | rhs; }

        /// <summary>
        /// Combines the two given expressions using the logical OR operator, if they
        /// are not null.
        /// </summary>
        /// <returns>
        /// The other expression if one of the given expressions is null,
        /// or an OrExpression combining them otherwise.
        /// </returns>
        public static Model.IExpression Combine(Model.IExpression lhs, Model.IExpression rhs)
        {
            // Either side may be null, so an optional condition can be folded in: Combine(null, x)
            // returns x, and Combine(null, null) returns null.
            if (lhs == null)
                return rhs;

            if (rhs == null)
                return lhs;

            // No flattening or duplicate check is done, so Combine(a, a) yields a OR a.
            return new OrExpression(lhs, rhs);
        }
    }
}
