using System;

namespace Vellavia.Expressions
{
    /// <summary>
    /// Represents a literal expression for an integer.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class IntegerLiteralExpression : Expression, Model.ILiteralExpression
    {
        /// <summary>
        /// Creates a new instance of the <see cref="IntegerLiteralExpression"/> class with the value 0.
        /// </summary>
        public IntegerLiteralExpression()
            : this(0)
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="IntegerLiteralExpression"/> class with the specified value.
        /// </summary>
        /// <param name="value">The value of the expression.</param>
        public IntegerLiteralExpression(int value)
        {
            // The int is boxed into the object-typed Value, so the property can later hold any
            // object.
            Value = value;
        }

        /// <summary>
        /// The (literal) value of the expression.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression.</returns>
        public override Type CheckTypes(Model.IExpressionEnvironment env)
        {
            // Always reports int, whatever Value currently holds; the type is fixed and Value is
            // not inspected.
            return typeof(int);
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The environment for which to evaluate the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(Model.IExpressionEnvironment env)
        {
            return Value;
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>A string representing the expression.</returns>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Creates a deep copy of this expression.
        /// </summary>
        /// <returns>A deep copy.</returns>
        public override object Clone()
        {
            IntegerLiteralExpression result = (IntegerLiteralExpression)base.Clone();
            // Value is set on the copy here instead of relying on what base.Clone copies.
            result.Value = Value;
            return result;
        }
    }
}
