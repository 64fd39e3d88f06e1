namespace Vellavia.Expressions
{
    /// <summary>
    /// An inequality expression rendered as "IS NOT".
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class IsNotExpression : InequalityExpression
    {
        /// <summary>
        /// Initialises an instance of the <see cref="IsNotExpression"/> class.
        /// </summary>
        public IsNotExpression()
        { }

        /// <summary>
        /// Initialises an instance of the <see cref="IsNotExpression"/> class with the specified left-hand side and right-hand side.
        /// </summary>
        /// <param name="lhs">The left-hand side of the expression.</param>
        /// <param name="rhs">The right-hand side of the expression.</param>
        public IsNotExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets "IS NOT" as the operator of this expression.
        /// </summary>
        protected override string Operator { get { return "IS NOT"; } }
    }
}
