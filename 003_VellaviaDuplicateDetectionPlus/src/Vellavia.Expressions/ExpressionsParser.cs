using System;
using System.Runtime.InteropServices;
using Antlr4.Runtime;
using Vellavia.Expressions.Model;
using Vellavia.Expressions.Parser;

namespace Vellavia.Expressions
{
	/// <summary>
	/// Parses the text of an expression into its <see cref="IExpression"/> model.
	/// </summary>
	[ComVisible(true)]
	public static class ExpressionsParser
	{
		/// <summary>
		/// Parses one expression; a syntax error throws an <see cref="ExpressionParseException"/>.
		/// </summary>
		/// <param name="expression">The text of the expression.</param>
		/// <param name="collapseMultiPartFields">Whether a dotted field name (a.b.c) stays one field, see <see cref="CollapseMultiPartFields"/>.</param>
		public static IExpression Parse(string expression, bool collapseMultiPartFields = false)
		{
			IExpression result;

			try
			{
				var stream = new CaseInsensitiveStringStream(expression);
				var lexer = new ExpressionLexer(stream);
				var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
				var parser = new ExpressionParser(tokenStream) { ErrorHandler = new BailErrorStrategy() };
				result = parser.single_expr().e;
			}
			catch (Exception ex)
			{
				throw new ExpressionParseException(ex);
			}

			if (collapseMultiPartFields)
				CollapseMultiPartFields(result);

			return result;
		}

		/// <summary>
		/// Turns each chain of field accesses (a.b.c) into one field whose name is the whole dotted name.
		/// </summary>
		public static void CollapseMultiPartFields(IExpression expression)
		{
			if (expression == null)
				return;

			var field = expression as IFieldExpression;

			while (field != null && field.Children.Count == 1 && field.Children[0] is IFieldExpression)
			{
				var child = (IFieldExpression)field.Children[0];
				field.FieldName += "." + child.FieldName;
				field.Children.Clear();

				foreach (var grandChild in child.Children)
					field.Children.Add(grandChild);
			}

			foreach (var child in expression.Children)
				CollapseMultiPartFields(child);
		}

		internal static T Configure<T>(T expression, IToken start, IToken end) where T : IExpression
		{
			expression.StartLineIndex = start.Line - 1;
			expression.StartCharIndex = start.Column;
			expression.EndLineIndex = end.Line - 1;
			expression.EndCharIndex = end.Column + end.StopIndex - end.StartIndex + 1;
			return expression;
		}

		internal static T Configure<T>(T expression, IToken start, IExpression end) where T : IExpression
		{
			expression.StartLineIndex = start.Line - 1;
			expression.StartCharIndex = start.Column;
			expression.EndLineIndex = end.EndLineIndex;
			expression.EndCharIndex = end.EndCharIndex;
			return expression;
		}

		internal static T Configure<T>(T expression, IExpression start, IToken end) where T : IExpression
		{
			expression.StartLineIndex = start.StartLineIndex;
			expression.StartCharIndex = start.StartCharIndex;
			expression.EndLineIndex = end.Line - 1;
			expression.EndCharIndex = end.Column + end.StopIndex - end.StartIndex + 1;
			return expression;
		}

		internal static T Configure<T>(T expression, IExpression start, IExpression end) where T : IExpression
		{
			expression.StartLineIndex = start.StartLineIndex;
			expression.StartCharIndex = start.StartCharIndex;
			expression.EndLineIndex = end.EndLineIndex;
			expression.EndCharIndex = end.EndCharIndex;
			return expression;
		}
	}
}
