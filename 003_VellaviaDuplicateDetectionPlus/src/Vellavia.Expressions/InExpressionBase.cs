using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    /// <summary>
    /// An "IN"-based expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class InExpressionBase : Expression
    {
        /// <summary>
        /// Holds one equality comparison per list entry. It is built on first use and reused by
        /// later CheckTypes and Evaluate calls.
        /// </summary>
        EqualityExpression[] _equalityExpressions;

        /// <summary>
        /// Creates a new instance of <see cref="InExpressionBase"/>.
        /// </summary>
        protected InExpressionBase() { }

        /// <summary>
        /// Creates a new instance of <see cref="InExpressionBase"/>.
        /// </summary>
        /// <param name="expression">The expression to compare.</param>
        /// <param name="parameters">The list of parameters making up the IN expression.</param>
        protected InExpressionBase(Model.IExpression expression, params Model.IExpression[] parameters)
            : base(ConstructExpressions(expression, parameters))
        { }

        /// <summary>
        /// Gets or sets the actual expression to evaluate.
        /// </summary>
        public Model.IExpression Value { get { return Children[0]; } set { ((IList<Model.IExpression>)Children)[0] = value; } }

        /// <summary>
        /// Gets or sets the list of values to check the actual expression against.
        /// </summary>
        public Model.IExpression[] ValueList
        {
            // This returns a new array, so changing it does not change Children.
            get { return Children.Skip(1).ToArray(); }
            // Children[0], the tested value, is kept and every entry after it is replaced. A null
            // array throws only after the old entries have been removed.
            set
            {
                while (Children.Count > 1) Children.RemoveAt(1);
                foreach (var val in value) Children.Add(val);
            }
        }

        /// <summary>
        /// Value is always at index 0, followed by the parameters in order. For example, x IN (1,
        /// 2) gives [x, 1, 2].
        /// </summary>
        static Model.IExpression[] ConstructExpressions(Model.IExpression expression, Model.IExpression[] parameters)
        {
            var list = new List<Model.IExpression> { expression };
            list.AddRange(parameters);
            return list.ToArray();
        }

        private void CreateEqualityExpressions()
        {
            if (_equalityExpressions != null)
                return;
            // Every comparison shares the same Value node, so Value is evaluated once per entry
            // tried.
            _equalityExpressions = Children
                .Skip(1)
                .Select(rhs => new EqualityExpression(Value, rhs))
                .ToArray();
        }

        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression.</returns>
        public override Type CheckTypes(IExpressionEnvironment env)
        {
            CreateEqualityExpressions();
            // Each comparison is type-checked so that an incompatible entry fails here. The result
            // type is always bool.
            foreach (var exp in _equalityExpressions)
                exp.CheckTypes(env);
            return typeof(bool);
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The instance of an <see cref="IExpressionEnvironment"/> to use when evaluating the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(IExpressionEnvironment env)
        {
            CreateEqualityExpressions();
            // Evaluation stops at the first match, so later entries are not evaluated. An empty
            // list gives false.
            foreach (var exp in _equalityExpressions)
                if ((bool)exp.Evaluate(env))
                    return true;
            return false;
        }

        /// <summary>
        /// Gets the name of the "IN"-based operator.
        /// </summary>
        protected virtual string OperatorName { get { return "IN"; } }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>A string representing the expression.</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(Children[0]);
            sb.Append(" ");
            sb.Append(OperatorName);
            sb.Append(" (");
            // Separators start from the second list entry, giving "x IN (1, 2)".
            for (int i = 1; i < Children.Count; i++)
            {
                if (i > 1) sb.Append(", ");
                sb.Append(Children[i]);
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
