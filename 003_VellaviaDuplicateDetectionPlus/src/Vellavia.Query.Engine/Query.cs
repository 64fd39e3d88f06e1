/*
 * Base class for the query types: it holds the formatter and timeout, turns the subclass's
 * ToString text into an ADO.NET command and runs it, and offers static factories for select,
 * insert, update and delete. When no formatter is set, one is chosen from the connection's type
 * before the text is built, because subclasses render their text through Formatter.
 */
namespace Vellavia.Query.Engine
{
	using Vellavia.Expressions.Model;
	using Vellavia.Query.Engine.Model;
	using Vellavia.Utilities.Database;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public abstract class Query : IQuery, ICloneable
	{
		public IQueryFormatter Formatter
		{
			get;
			set;
		}

		public TimeSpan Timeout { get; set; }

		/// <summary>
		/// Overrides call this first and then add parameters, since the formatter and the command
		/// text are settled here.
		/// </summary>
		protected virtual IDbCommand CreateCommand(IDbConnection con)
		{
			if (this.Formatter == null)
				this.Formatter = FormatterForConnection(con);

			var cmd = con.CreateCommand();
			cmd.CommandText = ToString();
			// The timeout is truncated to whole seconds, so 1.9 seconds becomes 1, and the default
			// zero TimeSpan gives 0.
			cmd.CommandTimeout = (int)Timeout.TotalSeconds;

			return cmd;
		}

		/// <summary>
		/// Depth-first walk that adds one command parameter per name; when a name repeats, the
		/// first value found is the one kept.
		/// </summary>
		protected void AddParameters(IDbCommand cmd, IExpression expr)
		{
			if (expr == null)
				return;

			var param = expr as IParameterExpression;
			if (param != null)
			{
				if (!cmd.Parameters.Contains(param.ParameterName))
				{
					DatabaseFactory.AddParameter(cmd, param.ParameterName, param.Value);
				}
			}

			foreach (var child in expr.Children)
				AddParameters(cmd, child);
		}

		/// <summary>
		/// Only joins contribute parameters here, from their join keys and recursively from both
		/// sides; a plain table adds none.
		/// </summary>
		protected void AddParameters(IDbCommand cmd, IDataSource dataSource)
		{
			var join = dataSource as IJoin;
			if (join != null)
			{
				AddParameters(cmd, join.JoinKey);
				AddParameters(cmd, join.Left);
				AddParameters(cmd, join.Right);
			}
		}

		public IDataReader ExecuteReader(IDbConnection connection)
		{
			if (this.Formatter == null)
				this.Formatter = FormatterForConnection(connection);

			var cmd = CreateCommand(connection);
			// The command is not disposed here; it is handed, together with its reader, to
			// DisposeCommandWithReader.
			return new DisposeCommandWithReader(cmd, cmd.ExecuteReader());
		}

		public int ExecuteNonQuery(IDbConnection connection)
		{
			using (var cmd = CreateCommand(connection))
				return cmd.ExecuteNonQuery();
		}

		public object ExecuteScalar(IDbConnection connection)
		{
			using (var cmd = CreateCommand(connection))
				return cmd.ExecuteScalar();
		}

		public static ISelectQuery Select(params IExpression[] fields)
		{
			var select = new SelectQuery();
			foreach (var expr in fields)
				select.Fields.Add(expr);

			return select;
		}

		public static ISelectQuery Select(IEnumerable<IExpression> fields)
		{
			return Select(fields.ToArray());
		}

		public static IUpdate Update(string table)
		{
			return new Update(table);
		}

		public static IInsert Insert(string table)
		{
			return new Insert(table);
		}

		public static IDelete Delete(string tableName)
		{
			return new Delete(tableName);
		}

		/// <summary>
		/// Matches exact provider invariant names; any other name gives null.
		/// </summary>
		public static IQueryFormatter FormatterForProvider(string providerName)
		{
			switch (providerName)
			{
				case "MySql.Data.MySqlClient":
					return new MySqlFormatter();
				case "System.Data.SqlClient":
					return new SqlServerFormatter();
			}

			return null;
		}

		public static IQueryFormatter FormatterForConnection(IDbConnection connection)
		{
			// Matches on the prefix of the connection type's full name; any other type gives null
			// and leaves Formatter unset.
			var connectionType = connection.GetType().FullName;
			if (connectionType.StartsWith("MySql.Data.MySqlClient"))
				return new MySqlFormatter();
			else if (connectionType.StartsWith("System.Data.SqlClient"))
				return new SqlServerFormatter();

			return null;
		}

		public abstract object Clone();
	}
}
