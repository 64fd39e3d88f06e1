namespace Vellavia.Expressions
{
    /// <summary>
    /// An equality expression rendered as "IS".
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class IsExpression : EqualityExpression
    {
        /// <summary>
        /// Initialises an instance of the <see cref="IsExpression"/> class.
        /// </summary>
        public IsExpression() { }

        /// <summary>
        /// Initialises an instance of the <see cref="IsExpression"/> class with the specified left-hand side and right-hand side.
        /// </summary>
        /// <param name="lhs">The left-hand side of the expression.</param>
        /// <param name="rhs">The right-hand side of the expression.</param>
        public IsExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets "IS" as the operator of this expression.
        /// </summary>
        protected override string Operator { get { return "IS"; } }
    }
}
