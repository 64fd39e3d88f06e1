/*
 * Turns query text into query model objects with the generated QueryLexer and QueryParser. Each
 * public method builds the same chain of character stream, lexer, token stream and parser, runs
 * one grammar rule, and returns the object that rule produced. Only the select parse can also
 * collapse multi-part field names. Offset and Unescape are internal helpers for moving parsed
 * positions and removing bracket quoting.
 */
namespace Vellavia.Query.Engine
{
	using Antlr4.Runtime;
	using Vellavia.Expressions.Model;
	using Vellavia.Expressions.Parser;
	using Vellavia.Query.Engine.Model;
	using Vellavia.Query.Engine.Parser;
	using System;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public static class QueriesParser
	{
		public static ISelectQuery ParseSelectQuery(string expression, bool collapseMultiPartFields = false)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			// BailErrorStrategy makes ANTLR throw at the first syntax error instead of recovering;
			// the other parse methods use the expressions parser's ErrorStrategy.
			var parser = new QueryParser(tokenStream) { ErrorHandler = new BailErrorStrategy() };
			parser.SetInput(lexer, stream);
			var result = parser.select().s;

			// Collapsing is applied to the selected fields, the join keys of the data source, the
			// filter and the sort expressions.
			if (collapseMultiPartFields)
			{
				foreach (var expr in result.Fields)
					Expressions.ExpressionsParser.CollapseMultiPartFields(expr);
				CollapseJoinKeys(result.DataSource);
				Expressions.ExpressionsParser.CollapseMultiPartFields(result.Filter);
				foreach (var sort in result.Sorts)
					Expressions.ExpressionsParser.CollapseMultiPartFields(sort.Expression);
			}

			return result;
		}

		/// <summary>
		/// Walks a join tree depth-first, visiting both sides of each join; a table or a null data
		/// source ends the recursion.
		/// </summary>
		private static void CollapseJoinKeys(IDataSource dataSource)
		{
			var join = dataSource as IJoin;
			if (join == null)
				return;

			Expressions.ExpressionsParser.CollapseMultiPartFields(join.JoinKey);
			CollapseJoinKeys(join.Left);
			CollapseJoinKeys(join.Right);
		}

		public static ICreateTable ParseCreateTable(string expression)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			var parser = new QueryParser(tokenStream) { ErrorHandler = new Expressions.Parser.ErrorStrategy() };
			parser.SetInput(lexer, stream);
			return parser.create_table().c;
		}

		public static IInsert ParseInsert(string expression)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			var parser = new QueryParser(tokenStream) { ErrorHandler = new Expressions.Parser.ErrorStrategy() };
			parser.SetInput(lexer, stream);
			return parser.insert().i;
		}

		public static IUpdate ParseUpdate(string expression)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			var parser = new QueryParser(tokenStream) { ErrorHandler = new Expressions.Parser.ErrorStrategy() };
			parser.SetInput(lexer, stream);
			return parser.update().u;
		}

		public static IDelete ParseDelete(string expression)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			var parser = new QueryParser(tokenStream) { ErrorHandler = new Expressions.Parser.ErrorStrategy() };
			parser.SetInput(lexer, stream);
			return parser.delete().d;
		}

		public static ISorts ParseSorts(string expression)
		{
			var stream = new CaseInsensitiveStringStream(expression);
			var lexer = new QueryLexer(stream);
			var tokenStream = new LinkedListTokenStream(new LinkedListTokenSource(lexer));
			var parser = new QueryParser(tokenStream) { ErrorHandler = new Expressions.Parser.ErrorStrategy() };
			parser.SetInput(lexer, stream);
			return parser.sort_list_complete().sorts;
		}

		/// <summary>
		/// Shifts the positions of an expression tree parsed from embedded text so that they refer
		/// to the enclosing text, where the embedded text begins at line startLineIndex and column
		/// startCharIndex; null is returned unchanged.
		/// </summary>
		internal static IExpression Offset(IExpression expression, int startLineIndex, int startCharIndex)
		{
			if (expression == null)
				return expression;

			expression.StartLineIndex += startLineIndex;
			expression.EndLineIndex += startLineIndex;
			if (expression.StartLineIndex == startLineIndex)
				expression.StartCharIndex += startCharIndex;
			if (expression.EndLineIndex == startLineIndex)
				expression.EndCharIndex += startCharIndex;

			foreach (var child in expression.Children)
				Offset(child, startLineIndex, startCharIndex);

			return expression;
		}

		/// <summary>
		/// Removes the square brackets from a quoted name and turns a doubled ]] back into ], so
		/// "[a]]b]" becomes "a]b"; any other name is returned as given.
		/// </summary>
		internal static string Unescape(string name)
		{
			if (name.StartsWith("[") && name.EndsWith("]"))
				return name.Substring(1, name.Length - 2).Replace("]]", "]");
			return name;
		}
	}
}
