namespace Vellavia.Expressions
{
    /// <summary>
    /// An "IN(x, y, ...)" expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class InExpression : InExpressionBase, Model.IInExpression
    {
        /// <summary>
        /// Creates a new instance of <see cref="InExpression"/>.
        /// </summary>
        public InExpression() { }

        /// <summary>
        /// Creates a new instance of <see cref="InExpression"/>.
        /// </summary>
        /// <param name="expression">The expression to compare.</param>
        /// <param name="parameters">The list of parameters making up the IN expression.</param>
        public InExpression(Model.IExpression expression, params Model.IExpression[] parameters)
            : base(expression, parameters)
        { }
    }
}
