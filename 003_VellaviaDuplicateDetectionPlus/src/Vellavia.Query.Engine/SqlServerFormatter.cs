/*
 * Renders select queries, data sources, sort lists, expressions and object names as SQL Server
 * text, laid out over several lines with tabs when Pretty is set. Paging uses TOP when only a
 * limit is given, and a ROW_NUMBER derived table when rows are skipped. CustomOptions is appended
 * once, after the whole statement including any unions. Handles names the expression types
 * Format(IExpression) writes itself, and EscapeObjectName brackets any name that is not a legal,
 * unreserved identifier.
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
	public class SqlServerFormatter : IPrettyQueryFormatter
	{
		/// <summary>
		/// A bare name must start with a letter, _, @ or #, and continue with letters, decimal
		/// digits, @, $, # or _.
		/// </summary>
		private static readonly Regex LegalIdentifier = new Regex(@"^[\p{L}_@#][\p{L}\p{Nd}@$#_]*$", RegexOptions.Compiled);
		private static readonly string[] ReservedWords;

		static SqlServerFormatter()
		{
			List<string> list = new List<string>();
			// One reserved word per line; the list must be sorted in case-insensitive ordinal
			// order for the BinarySearch in EscapeObjectName, and an absent resource makes the
			// type fail to initialize.
			using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Query.Engine.Resources.MSSQLReservedWords.txt"))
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
			ReservedWords = list.ToArray();
		}

		public string Format(ISelectQuery query)
		{
			string sql = FormatQuery(query);
			// The options go after the full text, so when there is a union they follow the last
			// query.
			if (!string.IsNullOrEmpty(CustomOptions))
				sql += " " + CustomOptions;
			return sql;
		}

		private string FormatQuery(ISelectQuery query)
		{
			var builder = new StringBuilder();
			builder.Append("SELECT");
			if (query.Distinct)
				builder.Append(" DISTINCT");

			// TOP is written only when nothing is skipped; with a skip, the limit goes into the
			// row number range instead.
			if (query.Limit != Int32.MaxValue && query.Skip == 0)
			{
				builder.Append(" TOP ");
				builder.Append(query.Limit);
			}

			foreach (var entry in query.Fields)
			{
				if (!object.ReferenceEquals(entry, query.Fields[0]))
					builder.Append(",");

				if (Pretty)
				{
					builder.AppendLine();
					builder.Append("\t");
				}
				else
					builder.Append(" ");

				builder.Append(entry.ToString(this));
			}

			// Skipping wraps the query in a derived table: the inner select repeats the fields and
			// adds a row number ordered by the sorts, or by (SELECT NULL) when there are none,
			// because ROW_NUMBER requires an ORDER BY.
			if (query.Skip != 0)
			{
				builder.Append(" FROM (SELECT ");
				foreach (var entry in query.Fields)
				{
					if (!object.ReferenceEquals(entry, query.Fields[0]))
						builder.Append(", ");
					builder.Append(entry.ToString(this));
				}
				builder.Append(", ROW_NUMBER() OVER (ORDER BY");
				builder.Append(query.Sorts.Count > 0 ? Format(query.Sorts) : " (SELECT NULL)");
				builder.Append(") AS rownum");
			}

			if (query.DataSource != null)
			{
				if (Pretty)
					builder.AppendLine();
				else
					builder.Append(" ");
				builder.Append("FROM");
				if (Pretty)
				{
					builder.AppendLine();
					builder.Append("\t");
				}
				else
					builder.Append(" ");

				builder.Append(Format(query.DataSource));
			}

			if (query.Filter != null)
			{
				if (Pretty)
					builder.AppendLine();
				else
					builder.Append(" ");
				builder.Append("WHERE");
				if (Pretty)
				{
					builder.AppendLine();
					builder.Append("\t");
				}
				else
					builder.Append(" ");

				builder.Append(query.Filter.ToString(this));
			}

			if (query.Groups.Count > 0)
			{
				if (Pretty)
					builder.AppendLine();
				else
					builder.Append(" ");
				builder.Append("GROUP BY");
				if (Pretty)
				{
					builder.AppendLine();
					builder.Append("\t");
				}
				else
					builder.Append(" ");

				bool first = true;
				foreach (var entry in query.Groups)
				{
					if (first)
						first = false;
					else
						builder.Append(", ");
					builder.Append(entry.ToString(this));
				}
			}

			// With a skip, the sorts are used only inside ROW_NUMBER and not as an outer ORDER BY.
			if (query.Sorts.Count > 0 && query.Skip == 0)
			{
				if (Pretty)
					builder.AppendLine();
				else
					builder.Append(" ");
				builder.Append("ORDER BY");
				builder.Append(Format(query.Sorts));
			}

			if (query.Skip != 0)
				builder.AppendFormat(") AS seq WHERE seq.rownum BETWEEN {0} and {1}", (long)query.Skip + 1, (long)query.Skip + query.Limit);

			if (query.Union != null)
			{
				if (Pretty)
				{
					builder.AppendLine();
					builder.AppendLine();
				}
				else
					builder.Append(" ");

				builder.Append("UNION");
				if (query.UnionMethod == UnionMethod.All)
					builder.Append(" ALL");

				if (Pretty)
				{
					builder.AppendLine();
					builder.AppendLine();
				}
				else
					builder.Append(" ");

				// The union branch calls FormatQuery, not Format, so CustomOptions is not repeated
				// inside it.
				builder.Append(FormatQuery(query.Union));
			}

			return builder.ToString();
		}

		public string LastInsertField
		{
			get
			{
				return "@@IDENTITY";
			}
		}

		public string Identity
		{
			get
			{
				// Identity column with seed 1 and increment 1.
				return "IDENTITY(1,1)";
			}
		}

		/// <summary>
		/// A table becomes its escaped name, an optional AS alias and a (NOLOCK) hint. Anything
		/// else is cast to IJoin, which throws if it is not one, and is written as left side, join
		/// keyword, right side and ON key, recursing into nested joins.
		/// </summary>
		private string Format(IDataSource dataSource)
		{
			var table = dataSource as ITable;
			if (table != null)
			{
				var formattedTable = EscapeObjectName(table.Name);
				if (!string.IsNullOrEmpty(table.Alias))
					formattedTable += " AS " + EscapeObjectName(table.Alias);
				if (table.NoLock)
					formattedTable += " (NOLOCK)";
				return formattedTable;
			}

			var join = (IJoin)dataSource;

			var builder = new StringBuilder();

			builder.Append(Format(join.Left));
			if (Pretty)
			{
				builder.AppendLine();
				builder.Append("\t");
			}
			else
				builder.Append(" ");

			switch (join.JoinMethod)
			{
				case JoinMethod.Inner: builder.Append("INNER JOIN "); break;
				case JoinMethod.LeftOuter: builder.Append("LEFT OUTER JOIN "); break;
				case JoinMethod.RightOuter: builder.Append("RIGHT OUTER JOIN "); break;
			}

			builder.Append(Format(join.Right));

			builder.Append(" ON ");
			builder.Append(join.JoinKey.ToString(this));

			return builder.ToString();
		}

		/// <summary>
		/// Each entry starts with a space, or with a newline and tab when Pretty is set, so callers
		/// append the result right after "ORDER BY"; two sorts give " a ASC, b DESC".
		/// </summary>
		private string Format(ISorts sorts)
		{
			var builder = new StringBuilder();
			foreach (var sort in sorts)
			{
				if (builder.Length > 0)
					builder.Append(",");

				if (Pretty)
				{
					builder.AppendLine();
					builder.Append("\t");
				}
				else
					builder.Append(" ");

				builder.Append(sort.Expression.ToString(this) + " " + (sort.Direction == SortDirection.Ascending ? "ASC" : "DESC"));
			}
			return builder.ToString();
		}

		public bool Handles(Type type)
		{
			if (typeof(ILiteralExpression).IsAssignableFrom(type))
				return true;
			if (typeof(ILikeExpression).IsAssignableFrom(type))
				return true;
			if (typeof(INotLikeExpression).IsAssignableFrom(type))
				return true;
			// AND is taken over only in pretty mode, where its right side starts on a new tabbed
			// line.
			if (Pretty && typeof(IAndExpression).IsAssignableFrom(type))
				return true;
			if (typeof(IAddExpression).IsAssignableFrom(type))
				return true;
			return false;
		}

		public string Format(IExpression expression)
		{
			var literal = expression as ILiteralExpression;
			if (literal != null)
			{
				var val = literal.Value;
				if (val is bool)
				{
					var boolVal = (bool)val;
					if (!boolVal)
						return "0";
					else
						return "1";
				}
				else if (val is string)
				{
					// Strings are quoted with embedded single quotes doubled, so O'Brien becomes
					// 'O''Brien'; other non-boolean literals use the expression's own ToString.
					return "'" + ((string)val).Replace("'", "''") + "'";
				}

				return expression.ToString();
			}
			var like = expression as ILikeExpression;
			if (like != null)
			{
				// The C# literal yields ESCAPE '\' in the SQL text, a single backslash.
				return like.LHS.ToString(this) + " LIKE " + like.RHS.ToString(this) + " ESCAPE '\\'";
			}
			var notLike = expression as INotLikeExpression;
			if (notLike != null)
			{
				return notLike.LHS.ToString(this) + " NOT LIKE " + notLike.RHS.ToString(this) + " ESCAPE '\\'";
			}
			var and = expression as IAndExpression;
			if (and != null && Pretty)
			{
				var builder = new StringBuilder();
				builder.Append(and.LHS.ToString(this));
				builder.Append(" AND ");
				builder.AppendLine();
				builder.Append("\t");
				builder.Append(and.RHS.ToString(this));
				return builder.ToString();
			}
			var plus = expression as IAddExpression;
			if (plus != null)
			{
				return plus.LHS.ToString(this) + " + " + plus.RHS.ToString(this);
			}

			return expression.ToString();
		}

		public virtual string EscapeObjectName(string name)
		{
			if (name == "*")
				return name;

			// Reserved words and names that are not legal identifiers are bracketed with ]
			// doubled: "Order Date" becomes "[Order Date]", "a]b" becomes "[a]]b]", and an empty
			// name becomes "[]"; QueriesParser.Unescape reverses this.
			if (LegalIdentifier.IsMatch(name) && Array.BinarySearch(ReservedWords, name, StringComparer.OrdinalIgnoreCase) < 0)
				return name;

			return "[" + name.Replace("]", "]]") + "]";
		}

		public bool Pretty
		{
			get;
			set;
		}

		public string CustomOptions
		{
			get;
			set;
		}
	}
}
