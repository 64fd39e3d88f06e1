/*
 * Renders select queries, single expressions and object names as MySQL text. Format passes itself
 * to the ToString of each field, source, filter and sort, and Handles names the expression types
 * whose text Format(IExpression) writes itself. The static constructor loads a reserved word list,
 * which EscapeObjectName searches to decide whether a name must be backquoted.
 */
namespace Vellavia.Query.Engine
{
	using Vellavia.Expressions.Model;
	using Vellavia.Query.Engine.Model;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using SortDirection = System.ComponentModel.ListSortDirection;

	[ComVisible(true)]
	public class MySqlFormatter : IQueryFormatter, IExpressionFormatter
	{
		private static readonly Regex PermittedUnquoted = new Regex(@"^[0-9a-zA-Z\u0080-\uFFFF$_]+$", RegexOptions.Compiled);
		/// <summary>
		/// Any non-empty name without a NUL character can be written in backquotes.
		/// </summary>
		private static readonly Regex PermittedQuoted = new Regex(@"^[\u0001-\uFFFF]+$", RegexOptions.Compiled);
		private static readonly Regex DigitsOnly = new Regex(@"^[0-9]+$", RegexOptions.Compiled);
		private static readonly Regex EndsWithSpace = new Regex(@" $", RegexOptions.Compiled);
		private static readonly string[] ReservedWords;

		static MySqlFormatter()
		{
			List<string> list = new List<string>();
			// Reads one reserved word per line from the embedded resource; if the resource is
			// absent the stream is null, the StreamReader constructor throws, and the type fails
			// to initialize.
			using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Query.Engine.Resources.MySQLReservedWords.txt"))
			using (StreamReader reader = new StreamReader(resourceStream))
			{
				while (true)
				{
					string item = reader.ReadLine();
					if (item == null)
						break;
					list.Add(item);
				}
			}
			// Array.BinarySearch in EscapeObjectName only finds a word when these lines are sorted
			// in case-insensitive ordinal order.
			ReservedWords = list.ToArray();
		}

		public bool DisableQueryCache
		{
			get;
			set;
		}

		public virtual string Format(ISelectQuery query)
		{
			var builder = new StringBuilder();
			builder.Append("SELECT");
			if (query.Distinct)
				builder.Append(" DISTINCT");

			if (DisableQueryCache)
				builder.Append(" SQL_NO_CACHE");

			builder.Append(" ");

			for (int i = 0; i < query.Fields.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				builder.Append(query.Fields[i].ToString(this));
			}

			if (query.DataSource != null)
			{
				builder.Append(" FROM ");
				builder.Append(query.DataSource.ToString(this));
			}

			if (query.Filter != null)
			{
				builder.Append(" WHERE ");
				builder.Append(query.Filter.ToString(this));
			}

			if (query.Groups.Count > 0)
			{
				builder.Append(" GROUP BY ");
				for (int i = 0; i < query.Groups.Count; i++)
				{
					if (i > 0)
						builder.Append(", ");
					builder.Append(query.Groups[i].ToString(this));
				}
			}

			// The union query is formatted recursively with its own clauses and is placed before
			// this query's ORDER BY and LIMIT.
			if (query.Union != null)
			{
				builder.Append(" UNION ");
				if (query.UnionMethod == UnionMethod.All)
					builder.Append("ALL ");
				builder.Append(Format(query.Union));
			}

			if (query.Sorts.Count > 0)
			{
				builder.Append(" ORDER BY ");
				for (int i = 0; i < query.Sorts.Count; i++)
				{
					if (i > 0)
						builder.Append(", ");
					builder.Append(query.Sorts[i].Expression.ToString(this));
					if (query.Sorts[i].Direction == SortDirection.Ascending)
						builder.Append(" ASC");
					else
						builder.Append(" DESC");
				}
			}

			// Int32.MaxValue means no limit. Skip 20 with Limit 10 gives " LIMIT 20,10", Skip 0
			// with Limit 5 gives " LIMIT 5", and Skip 5 with no limit gives " LIMIT 5,2147483647".
			if (query.Limit != Int32.MaxValue || query.Skip != 0)
			{
				builder.Append(" LIMIT ");
				if (query.Skip != 0)
				{
					builder.Append(query.Skip);
					builder.Append(",");
				}
				builder.Append(query.Limit);
			}

			return builder.ToString();
		}

		public virtual string LastInsertField
		{
			get
			{
				return "LAST_INSERT_ID()";
			}
		}

		public virtual string Identity
		{
			get
			{
				return "AUTO_INCREMENT";
			}
		}

		public virtual bool Handles(Type type)
		{
			if (typeof(IParameterExpression).IsAssignableFrom(type))
				return true;
			if (typeof(ILikeExpression).IsAssignableFrom(type))
				return true;
			if (typeof(INotLikeExpression).IsAssignableFrom(type))
				return true;
			if (typeof(ILiteralExpression).IsAssignableFrom(type))
				return true;

			return false;
		}

		public virtual string Format(IExpression expression)
		{
			var parameter = expression as IParameterExpression;
			if (parameter != null)
			{
				// The parameter is renamed in place to the ? prefix, so "@id" becomes "?id", and
				// the expression keeps that new name afterwards.
				if (!parameter.ParameterName.StartsWith("?"))
					parameter.ParameterName = "?" + parameter.ParameterName.TrimStart('@');
				return parameter.ParameterName;
			}
			var like = expression as ILikeExpression;
			if (like != null)
			{
				// The C# literal yields ESCAPE '\\' in the SQL text, which MySQL reads as a single
				// backslash escape character.
				return like.LHS.ToString(this) + " LIKE " + like.RHS.ToString(this) + " ESCAPE '\\\\'";
			}
			var notLike = expression as INotLikeExpression;
			if (notLike != null)
			{
				return notLike.LHS.ToString(this) + " NOT LIKE " + notLike.RHS.ToString(this) + " ESCAPE '\\\\'";
			}
			var literal = expression as ILiteralExpression;
			if (literal != null)
			{
				var val = literal.Value;
				// Booleans become 0 or 1; any other literal falls through to the expression's own
				// ToString.
				if (val is bool)
				{
					var boolVal = (bool)val;
					if (!boolVal)
						return "0";
					else
						return "1";
				}
			}

			return expression.ToString();
		}

		public virtual string EscapeObjectName(string name)
		{
			if (name == "*")
				return name;

			// A name is left bare only if every character is in the unquoted set and a
			// case-insensitive search of the reserved words does not find it.
			bool permitted = PermittedUnquoted.IsMatch(name) && Array.BinarySearch(ReservedWords, name, StringComparer.OrdinalIgnoreCase) < 0;

			if (!(permitted || PermittedQuoted.IsMatch(name)))
				throw new ArgumentOutOfRangeException("name", name, "Object name contains illegal characters");
			// These checks apply whether or not the name will be quoted: "123" and "name " are
			// rejected, and an empty string already fails the illegal-characters check.
			if (DigitsOnly.IsMatch(name))
				throw new ArgumentOutOfRangeException("name", name, "Object name may not contain only digits");
			if (EndsWithSpace.IsMatch(name))
				throw new ArgumentOutOfRangeException("name", name, "Object name may not end with a space");

			if (permitted)
				return name;
			else
				return "`" + name.Replace("`", "``") + "`";
		}
	}
}
