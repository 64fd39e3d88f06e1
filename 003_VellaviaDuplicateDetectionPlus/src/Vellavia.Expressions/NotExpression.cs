using System;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    /// <summary>
    /// Represents a logical "NOT" expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class NotExpression : UnaryExpression, Model.INotExpression
    {
        /// <summary>
        /// Creates a new instance of the <see cref="NotExpression"/> class.
        /// </summary>
        public NotExpression() { }

        /// <summary>
        /// Creates a new instance of the <see cref="NotExpression"/> class.
        /// </summary>
        /// <param name="value">The value of the expression.</param>
        public NotExpression(Model.IExpression value) : base(value) { }
        
        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression.</returns>
        public override Type CheckTypes(Model.IExpressionEnvironment env)
        {
            var type = base.CheckTypes(env);
            // Only bool operands pass. Evaluate's (bool) cast depends on this, and throws on a
            // non-bool child if the check was skipped.
            if (type != typeof(bool))
                throw new ExpressionTypeException(this, "NOT is not defined for operands of type '" + type.Name + "'");

            return type;
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The instance of an <see cref="IExpressionEnvironment"/> to use when evaluating the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(Model.IExpressionEnvironment env)
        {
            // Negates the child's value, which must be a boxed bool.
            return !(bool)base.Evaluate(env);
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>A string representing the expression.</returns>
        public override string ToString()
        {
            // Renders with "!" rather than the word NOT used in the type error message.
            return "!" + Child;
        }
    }
}
