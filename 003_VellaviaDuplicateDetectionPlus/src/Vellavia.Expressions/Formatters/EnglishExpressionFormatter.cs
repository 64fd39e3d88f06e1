/*
 * Renders expressions as English phrases. Handles says which expression types are accepted, and
 * Format sends like, equality, not-in and in expressions to private overloads, throwing
 * NotSupportedException for anything else. Operands are rendered with ToString(this), so nested
 * parts pass back through this formatter. Like patterns are worded by where their '_' and '%'
 * wildcards sit, which RetrieveLikeIndexes finds recursively.
 */
namespace Vellavia.Expressions.Formatters
{
    #region Using Directives

    using Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    #endregion // Using Directives

    /// <summary>
    /// Provides English-language implementations of expressions.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EnglishExpressionFormatter : IExpressionFormatter
    {
        /// <summary>
        /// Returns whether or not a type can be handled.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>True if the type can be handled.</returns>
        public Boolean Handles(Type type)
        {
            if (typeof(ILikeExpression).IsAssignableFrom(type))
            {
                return true;
            }

            if (typeof(IEqualityExpression).IsAssignableFrom(type))
            {
                return true;
            }

            if (typeof(InExpression).IsAssignableFrom(type))
            {
                return true;
            }

            if (typeof(NotInExpression).IsAssignableFrom(type))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an expression string for an expression value.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>An expression string.</returns>
        public String Format(IExpression expression)
        {
            if (expression is ILikeExpression likeExpression)
            {
                return Format(likeExpression);
            }

            if (expression is IEqualityExpression equalityExpression)
            {
                return Format(equalityExpression);
            }

            // NotInExpression is tested before IInExpression, so an expression matching both gets
            // the "is not" wording.
            if (expression is NotInExpression notInExpression)
            {
                return Format(notInExpression);
            }

            if (expression is IInExpression inExpression)
            {
                return Format(inExpression);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an expression string supporting nested quotes based on format type.
        /// </summary>
        public string EscapeObjectName(string name)
        {
            // Names are returned unchanged.
            return name;
        }

        private String Format(ILikeExpression likeExpression)
        {
            if (likeExpression.RHS is ILiteralExpression literalExpression)
            {
                // The cast requires the literal value to be a String; any other value type throws
                // InvalidCastException.
                var value = (String)literalExpression.Value;
                var indexes = RetrieveLikeIndexes(value, new List<Int32>());

                var comparison = " matches ";
                // Wording by wildcard positions: "%abc" gives [0] and "ends with", "abc%" gives
                // [3] and "begins with", and "%abc%" gives [0, 4] and "contains". Any other
                // layout, such as "a%b" with [1], keeps "matches".
                if (indexes.Count == 1)
                {
                    if (indexes[0] == 0)
                    {
                        comparison = " ends with ";
                    }
                    else if (indexes[0] == value.Length - 1)
                    {
                        comparison = " begins with ";
                    }
                }
                else if (indexes.Count == 2)
                {
                    if (indexes[0] == 0 && indexes[1] == value.Length - 1)
                    {
                        comparison = " contains ";
                    }
                }

                var lhs = likeExpression.LHS.ToString(this);
                // Every '_' and '%' is removed from the rendered right side, including any in the
                // middle of the pattern.
                var rhs = likeExpression.RHS.ToString(this).Replace("_", String.Empty).Replace("%", String.Empty);

                return lhs + comparison + rhs;
            }

            // A non-literal right side falls back to the expression's own ToString; the equality
            // overload below does the same.
            return likeExpression.ToString();
        }

        private String Format(IEqualityExpression equalityExpression)
        {
            if (equalityExpression.RHS is ILiteralExpression)
            {
                var lhs = equalityExpression.LHS.ToString(this);
                var rhs = equalityExpression.RHS.ToString(this);

                return lhs + " is " + rhs;
            }

            return equalityExpression.ToString();
        }

        private String Format(NotInExpression notInExpression)
        {
            var sb = new StringBuilder();
            sb.Append(notInExpression.Value.ToString(this));
            sb.Append(" is not ");
            // Items are comma-separated, with "or " before the last one when there are at least
            // two: [1, 2, 3] gives "1, 2, or 3" and [1, 2] gives "1, or 2". A single item has no
            // separator, and an empty list leaves the text ending in " is not ".
            for (var i = 0; i < notInExpression.ValueList.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                if (i == notInExpression.ValueList.Length - 1 && i > 0)
                    sb.Append("or ");
                sb.Append(notInExpression.ValueList[i].ToString(this));
            }

            return sb.ToString();
        }

        private String Format(IInExpression inExpression)
        {
            var sb = new StringBuilder();
            sb.Append(inExpression.Value.ToString(this));
            sb.Append(" is ");
            // Same joining as the not-in overload, so [a, b] gives "x is a, or b".
            for (var i = 0; i < inExpression.ValueList.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                if (i == inExpression.ValueList.Length - 1 && i > 0)
                    sb.Append("or ");
                sb.Append(inExpression.ValueList[i].ToString(this));
            }

            return sb.ToString();
        }

        private List<Int32> RetrieveLikeIndexes(String literalString, List<Int32> currentIndexes)
        {
            // The highest recorded index is where the search resumes: with none recorded it starts
            // at 0, otherwise one past it. Each wildcard is therefore recorded once and in
            // ascending order.
            var max = currentIndexes.Count() == 0 ? 0 : currentIndexes.Max();

            // Stops once the last found index is the final character. With an empty list max is 0,
            // so a one-character value such as "%" returns no indexes and is worded with
            // "matches".
            if (max + 1 == literalString.Length)
            {
                return currentIndexes;
            }

            var indexOfAny = literalString.IndexOfAny(new[] { '_', '%' }, currentIndexes.Count() == 0 ? max : max + 1);
            if (indexOfAny == -1)
            {
                return currentIndexes;
            }

            currentIndexes.Add(indexOfAny);

            // Each wildcard found adds one level of recursion.
            return RetrieveLikeIndexes(literalString, currentIndexes);
        }
    }
}
