namespace Vellavia.Expressions
{
    /// <summary>
    /// A NOT LIKE expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class NotLikeExpression : BinaryExpression, Model.INotLikeExpression
    {
        /// <summary>
        /// Creates an instance of the <see cref="NotLikeExpression"/> class.
        /// </summary>
        public NotLikeExpression() { }

        /// <summary>
        /// Creates an instance of the <see cref="NotLikeExpression"/> class.
        /// </summary>
        /// <param name="lhs">
        /// The left-hand side expression.
        /// </param>
        /// <param name="rhs"> 
        /// The right-hand side expression. This should be a StringLiteralExpression.
        /// </param>
        public NotLikeExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator
        {
            get { return "NOT LIKE";}
        }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod
        {
            // Like LikeExpression, there is no operator method name; matching is done by Invoke.
            get { return null; }
        }

        /// <summary>
        /// Invokes the NOT LIKE operation on the specified value and pattern.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="pattern">The pattern to test against.</param>
        /// <returns>True if value does not match the specified pattern; otherwise, false.</returns>
        public static bool Invoke(string value, string pattern)
        {
            // Uses LikeExpression.GetRegex and the same options, so for any value and pattern
            // exactly one of LIKE and NOT LIKE is true. Example: "Abc" NOT LIKE 'a%' is false
            // because case is ignored.
            return !System.Text.RegularExpressions.Regex.IsMatch(value, LikeExpression.GetRegex(pattern), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }
    }
}
