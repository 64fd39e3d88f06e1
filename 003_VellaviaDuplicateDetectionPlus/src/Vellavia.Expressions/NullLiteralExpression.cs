using System;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    /// <summary>
    /// An expression for a null literal.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class NullLiteralExpression : Expression, Model.ILiteralExpression
    {
        /// <summary>
        /// Creates an instance of the <see cref="NullLiteralExpression"/> class.
        /// </summary>
        public NullLiteralExpression() { }

        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression which in this case is always null.</returns>
        public override Type CheckTypes(Model.IExpressionEnvironment env) { return null; }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The instance of an <see cref="IExpressionEnvironment"/> to use when evaluating the expression.</param>
        /// <returns>The evaluated expression which in this case is always null.</returns>
        public override object Evaluate(Model.IExpressionEnvironment env) { return null; }

        /// <summary>
        /// The value of the expression, which in this case is always null.
        /// </summary>
        public object Value { get { return null; } set { } }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>"null".</returns>
        public override string ToString() { return "null"; }
    }
}
