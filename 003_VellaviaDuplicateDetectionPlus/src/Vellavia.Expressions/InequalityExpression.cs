using System;

namespace Vellavia.Expressions
{
    /// <summary>
    /// A binary inequality expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class InequalityExpression : BinaryExpression, Model.IInequalityExpression
    {
        /// <summary>
        /// Creates an instance of the <see cref="InequalityExpression"/> class.
        /// </summary>
        public InequalityExpression() { }

        /// <summary>
        /// Creates an instance of the <see cref="InequalityExpression"/> class.
        /// </summary>
        /// <param name="lhs">The left-hand value of the expression.</param>
        /// <param name="rhs">The right-hand value of the expression.</param>
        public InequalityExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs) { }

        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator { get { return "<>"; } }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod { get { return "op_Inequality"; } }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(int x, int y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(uint x, uint y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(long x, long y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(ulong x, ulong y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(bool x, bool y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(object x, object y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(Delegate x, Delegate y) { return x != y; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(string x, NullLiteralExpression y) { return x != null; }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(Guid x, string y)
        {
            // Guid.Parse throws for null or unparsable text. Parsing also lets different textual
            // forms of one GUID, such as upper or lower case or braces, count as equal.
            var parsed = Guid.Parse(y);
            return x != parsed;
        }

        /// <summary>
        /// Invokes the method representing this operator.
        /// </summary>
        /// <param name="x">The left-hand value.</param>
        /// <param name="y">The right-hand value.</param>
        /// <returns>True if the two values are inequal; otherwise, false.</returns>
        public static bool Invoke(string x, Guid y)
        {
            // This mirrors the Guid-first overload with the operands swapped. Bad text throws
            // before any comparison is made.
            var parsed = Guid.Parse(x);
            return y != parsed;
        }

        /// <summary>
        /// Evaluates the binary expression where the left-hand value is null using the provided right-hand value.
        /// </summary>
        /// <param name="rhs">The right-hand value.</param>
        /// <param name="lhsType">The type of the left-hand value.</param>
        /// <param name="rhsType">The type of the right-hand value.</param>
        /// <param name="result">The result of the expression.</param>
        /// <returns>True if shortcut evaluation is defined for this expression; otherwise, false.</returns>
        public override bool EvaluateWithLHSNull(object rhs, Type lhsType, Type rhsType, out object result)
        {
            // A null left side is unequal to anything non-null, and null <> null is false.
            // Returning true means this shortcut applies whatever the declared types are.
            result = rhs != null;
            return true;
        }

        /// <summary>
        /// Evaluates the binary expression where the right-hand value is null using the provided left-hand value.
        /// </summary>
        /// <param name="lhs">The left-hand value.</param>
        /// <param name="lhsType">The type of the left-hand value.</param>
        /// <param name="rhsType">The type of the right-hand value.</param>
        /// <param name="result">The result of the expression.</param>
        /// <returns>True if shortcut evaluation is defined for this expression; otherwise, false.</returns>
        public override bool EvaluateWithRHSNull(object lhs, Type lhsType, Type rhsType, out object result)
        {
            // This mirrors the left-null case: the result is true exactly when the left value is
            // non-null.
            result = lhs != null;
            return true;
        }
    }
}
