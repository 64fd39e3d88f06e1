using System;
using System.Collections.Generic;

namespace Vellavia.Expressions
{
    /// <summary>
    /// A sequence of (possibly nested) field accesses.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FieldExpression : Expression, Model.IFieldExpression
    {
        /// <summary>
        /// Creates a new field expression.
        /// </summary>
        public FieldExpression()
        {
        }

        /// <summary>
        /// Creates a new field expression.
        /// </summary>
        /// <param name="fieldName">The name of the field node.</param>
        public FieldExpression(string fieldName)
        {
            FieldName = fieldName;
        }

        /// <summary>
        /// Creates a new field expression.
        /// </summary>
        /// <param name="fieldName">The name of the field node.</param>
        /// <param name="child">The child expression node.</param>
        public FieldExpression(string fieldName, Model.IMemberAccessExpression child)
            : base(child)
        {
            FieldName = fieldName;
        }

        /// <summary>
        /// Gets or sets the name of the field node.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression.</returns>
        public override Type CheckTypes(Model.IExpressionEnvironment env)
        {
            // A missing name and a name mapped to null both report the field as undefined.
            if (!env.Fields.TryGetValue(FieldName, out var field) || field == null)
            {
                throw new ExpressionTypeException(this, "Field '" + FieldName + "' is not defined");
            }
            //instance of variable
            if (Children.Count == 0)
            {
                return field.FieldType;
            }
            else
            {
                //in general case evaluated variable type is used
                if (field.Value != null)
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.Value, env);
                }
                else
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.FieldType, env);
                }
            }
        }

        /// <summary>
        /// Checks the type of this expression using the specified environment and parent instance type.
        /// </summary>
        /// <param name="instanceType">The type of the instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression or null if unknown.</returns>
        public Type CheckTypes(Type instanceType, Model.IExpressionEnvironment env)
        {
            // Nested lookup goes through the instance type, so only the first segment is resolved
            // from the top-level fields.
            var field = env.Fields[instanceType, FieldName];

            if (field == null)
            {
                throw new ExpressionTypeException(this, "Field '" + FieldName + "' is not defined");
            }

            if (Children.Count == 0)
            {
                return field.FieldType;
            }
            else
            {
                // Same rule as the top-level overload: prefer the runtime value, fall back to the
                // declared type.
                if (field.Value != null)
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.Value, env);
                }
                else
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.FieldType, env);
                }
            }
        }

        /// <summary>
        /// Checks the type of this expression using the specified environment and parent instance.
        /// </summary>
        /// <param name="instance">The instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression or null if unknown.</returns>
        public Type CheckTypes(object instance, Model.IExpressionEnvironment env)
        {
            var field = env.Fields[instance, FieldName];

            if (field == null)
            {
                throw new ExpressionTypeException(this, "Field '" + FieldName + "' is not defined");
            }

            if (Children.Count == 0)
            {
                return field.FieldType;
            }
            else
            {
                if (field.Value != null)
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.Value, env);
                }
                else
                {
                    return ((Model.IMemberAccessExpression)Children[0]).CheckTypes(field.FieldType, env);
                }
            }
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The environment for which to evaluate the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(Model.IExpressionEnvironment env)
        {
            var field = env.Fields[FieldName];

            if (field == null)
            {
                throw new ExpressionTypeException(this, "Field '" + FieldName + "' is not defined");
            }

            // A null intermediate value yields null for the whole chain instead of evaluating the
            // nested member.
            if (Children.Count == 0) // instance of variable
                return field.Value;
            else if (field.Value == null)
                return null;
            else
                return ((Model.IMemberAccessExpression)Children[0])
                    .Evaluate(field.Value, env);
        }

        /// <summary>
        /// Evaluates the expression using the provided parent instance and environment.
        /// </summary>
        /// <param name="instance">The instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to evaluate the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public object Evaluate(object instance, Model.IExpressionEnvironment env)
        {
            var field = env.Fields[instance, FieldName];

            if (field == null)
            {
                throw new ExpressionTypeException(this, "Field '" + FieldName + "' is not defined");
            }

            if (Children.Count == 0)
                return field.Value;
            else if (field.Value == null)
                return null;
            else
                return ((Model.IMemberAccessExpression)Children[0]).Evaluate(field.Value, env);
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <param name="formatter">The (optional) instance of an <see cref="Expressions.Model.IExpressionFormatter"/> used to format the expression.</param>
        /// <returns>A string representing the expression.</returns>
        public override string ToString(Model.IExpressionFormatter formatter)
        {
            // Without a formatter, names are not escaped.
            if (formatter == null)
                return ToString();
            var s = formatter.EscapeObjectName(FieldName);
            // Only Children[0] is used; deeper segments are nested inside that child.
            if (Children.Count > 0)
                s += "." + Children[0].ToString(formatter);
            return s;
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>A string representing the expression.</returns>
        public override string ToString()
        {
            if (Children.Count == 0)
                return FieldName;
            else
                return FieldName + "." + Children[0];
        }

        /// <summary>
        /// Creates a deep copy of this expression.
        /// </summary>
        /// <returns>A deep copy.</returns>
        public override object Clone()
        {
            FieldExpression result = (FieldExpression)base.Clone();
            result.FieldName = FieldName;
            return result;
        }

        /// <summary>
        /// Splits a dotted name, treating bracketed segments as single names. For example,
        /// "a.[b.c].d" gives ["a", "b.c", "d"] and "[x]]y]" gives ["x]y"]. A '[' with no later
        /// closing ']' leaves its pieces split and unchanged.
        /// </summary>
        internal static string[] Split(string name)
        {
            // Split at dots
            var parts = new List<string>(name.Split('.'));

            // Restore the original names of things that had dots in their names
            // We use [] brackets to escape dots in names. If a name contains a literal ']'
            // then we double it up.
            int i0 = -1;
            for (int i = 0; i < parts.Count; i++)
            {
                if (i0 == -1 && parts[i].StartsWith("["))
                    i0 = i;
                // One segment such as "[x]" can both open and close a bracket.
                if (i0 != -1 && parts[i].EndsWith("]"))
                {
                    var part = string.Join(".", parts.ToArray(), i0, i - i0 + 1);
                    // Strips the outer brackets and turns each doubled "]]" back into "]".
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                    parts[i0] = part;
                    parts.RemoveRange(i0 + 1, i - i0);
                    // Rewinds to the merged entry; the loop increment then resumes just after it.
                    i = i0;
                    i0 = -1;
                }
            }

            return parts.ToArray();
        }
    }
}
