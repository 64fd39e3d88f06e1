/*
 * A quoted string literal that prints itself back in source form with escapes, and can turn quoted
 * source text back into its value. SqlStyleEscape records whether quotes were doubled, so printing
 * can reproduce the same style.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public class StringLiteralExpression : Expression, ILiteralExpression
	{
		public StringLiteralExpression()
			: this(null)
		{ }

		public StringLiteralExpression(string value)
		{
			Value = value;
			Escape = true; // Default to escaping strings
		}

		public object Value { get; set; }

		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return typeof(string);
		}

		public override object Evaluate(IExpressionEnvironment env)
		{
			return Value;
		}

		public override string ToString()
		{
			// ToString expects Value to hold a string. With Escape on, it's prints as 'it\'s', or
			// as 'it''s' when SqlStyleEscape is set. Backslashes are doubled first so that the
			// ones added later are not doubled again.
			var val = (string)Value;
			if (Escape)
				val = val.Replace("\\", "\\\\").Replace("'", SqlStyleEscape ? "''" : "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");

			return "'" + val + "'";
		}

		public bool Escape { get; set; }
		public bool SqlStyleEscape { get; set; }

		/// <summary>
		/// Drops the first and last characters (the quotes) and replaces each two-character escape
		/// with one character. The search resumes after the replacement, so the result is not
		/// rescanned. Example: 'a''b' gives a'b with sqlStyleEscape true. A backslash or quote that
		/// is the last character is kept as it is.
		/// </summary>
		public static string Unescape(string s, out bool sqlStyleEscape)
		{
			s = s.Substring(1, s.Length - 2);
			sqlStyleEscape = false;

			int match = -1;

			while ((match = s.IndexOfAny(new char[] { '\\', '\'' }, match + 1)) != -1)
			{
				if (match < s.Length - 1)
				{
					char c1 = s[match];
					char c2 = s[match + 1];
					s = s.Remove(match, 2);
					char escaped;
					switch (c2)
					{
						case '\\':
							escaped = '\\';
							break;
						case 'r':
							escaped = '\r';
							break;
						case 'n':
							escaped = '\n';
							break;
						case 't':
							escaped = '\t';
							break;
						case '\'':
							escaped = '\'';
							break;
						default:
							throw new FormatException("Unrecognised escape sequence \\" + c2);
					}
					s = s.Insert(match, new string(escaped, 1));
					if (c1 == '\'' && c2 == '\'')
						sqlStyleEscape = true;
				}
			}

			return s;
		}

		/// <summary>
		/// Clone the expression
		/// </summary>
		/// <returns>A copy of the expression</returns>
		public override object Clone()
		{
			var clone = (StringLiteralExpression)base.Clone();

			clone.Value = Value;
			clone.Escape = Escape;
			clone.SqlStyleEscape = SqlStyleEscape;
			return clone;
		}
	}
}
