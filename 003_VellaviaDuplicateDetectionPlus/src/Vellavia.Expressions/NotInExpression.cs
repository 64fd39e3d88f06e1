using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    /// <summary>
    /// A "NOT IN (x, y, ...)" expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class NotInExpression : InExpressionBase, Model.INotInExpression
    {
        /// <summary>
        /// Creates a new instance of <see cref="NotInExpression"/>.
        /// </summary>
        public NotInExpression() { }

        /// <summary>
        /// Creates a new instance of <see cref="NotInExpression"/>.
        /// </summary>
        /// <param name="expression">The expression to compare.</param>
        /// <param name="parameters">The list of parameters making up the NOT IN expression.</param>
        public NotInExpression(Model.IExpression expression, params Model.IExpression[] parameters)
            : base(expression, parameters)
        {
        }

        /// <summary>
        /// Gets the name of the NOT IN operator.
        /// </summary>
        protected override string OperatorName
        {
            // Only the name and the negated result differ from the IN form; the membership test
            // itself is inherited.
            get { return "NOT IN"; }
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The instance of an <see cref="IExpressionEnvironment"/> to use when evaluating the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(Model.IExpressionEnvironment env)
        {
            // Flips the inherited IN result, which must be a boxed bool for the cast to succeed.
            return !(bool)base.Evaluate(env);
        }
    }
}
