namespace Vellavia.Expressions
{
    /// <summary>
    /// A LIKE expression.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class LikeExpression : BinaryExpression, Model.ILikeExpression
    {
        /// <summary>
        /// Creates an instance of the <see cref="LikeExpression"/> class.
        /// </summary>
        public LikeExpression() { }

        /// <summary>
        /// Creates an instance of the <see cref="LikeExpression"/> class.
        /// </summary>
        /// <param name="lhs">
        /// The left-hand side expression.
        /// </param>
        /// <param name="rhs"> 
        /// The right-hand side expression. This should be a StringLiteralExpression.
        /// </param>
        public LikeExpression(Model.IExpression lhs, Model.IExpression rhs) : base(lhs, rhs){ }


        /// <summary>
        /// Gets the string representation of this operator.
        /// </summary>
        protected override string Operator { get { return "LIKE"; } }

        /// <summary>
        /// Gets the name of the method representing this operation.
        /// </summary>
        protected override string OperatorMethod { get { return null; } }

        /// <summary>
        /// Invokes the LIKE operation on the specified value and pattern.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <param name="pattern">The pattern to test against.</param>
        /// <returns>True if value matches the specified pattern; otherwise, false.</returns>
        public static bool Invoke(string value, string pattern)
        {
            // IgnoreCase makes 'abc' LIKE 'A%' match. Singleline lets '.' match a newline, so %
            // and _ also span line breaks.
            return System.Text.RegularExpressions.Regex.IsMatch(value, GetRegex(pattern), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>
        /// Creates a regex string equivalent to the given LIKE pattern.
        /// </summary>
        public static string GetRegex(string pattern)
        {
            // The pattern is anchored with ^ and $, so it must cover the whole value: 'ab%'
            // matches "abc" but not "xabc".
            var sb = new System.Text.StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                // A backslash makes the next character literal: '50\%' becomes "^50%$" and matches
                // only "50%". A trailing lone backslash fails the length test and is escaped as a
                // literal backslash.
                if (c == '\\' && i + 1 < pattern.Length)
                    sb.Append(System.Text.RegularExpressions.Regex.Escape(pattern[++i].ToString()));
                else if (c == '%')
                    sb.Append(".*");
                else if (c == '_')
                    sb.Append('.');
                else
                    sb.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
            }
            sb.Append('$');
            return sb.ToString();
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <param name="formatter">The (optional) instance of an <see cref="Expressions.Model.IExpressionFormatter"/> used to format the expression.</param>
        /// <returns>A string representing the expression.</returns>
        public override string ToString(Model.IExpressionFormatter formatter)
        {
            // A formatter is used only if it handles this exact type; otherwise the base rendering
            // applies.
            if (formatter != null && formatter.Handles(GetType()))
                return formatter.Format(this);
            return base.ToString(formatter);
        }

        /// <summary>
        /// Escape a literal string that will appear as an operand to
        /// the LIKE operator.
        /// </summary>
        public static string EscapeLiteral(string s)
        {
            // Backslashes must be doubled first. Otherwise the backslashes added for _ and % would
            // be doubled too. Example: "a_b" becomes "a\_b".
            s = s.Replace("\\", "\\\\");
            s = s.Replace("_", "\\_");
            s = s.Replace("%", "\\%");
            return s;
        }
    }
}
