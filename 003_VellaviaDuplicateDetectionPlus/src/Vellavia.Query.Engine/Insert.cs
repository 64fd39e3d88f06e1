/*
 * Builds an SQL INSERT statement from a table name, an optional column list, and either a list of
 * value expressions or a select query. ToString renders the text through the inherited Formatter.
 * CreateCommand relies on the base class to set that text and pick a formatter before it adds
 * parameters from the value expressions.
 */
namespace Vellavia.Query.Engine
{
	using Vellavia.Expressions;
	using Vellavia.Expressions.Model;
	using Vellavia.Query.Engine.Model;
	using System.Data;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;

	[ComVisible(true)]
	public class Insert : Query, IInsert
	{
		public Insert()
		{
			// Columns starts empty, and Values is created here and has no setter, so the VALUES
			// branch of ToString can always iterate it.
			Columns = new string[0];
			Values = new Expressions();
		}

		public Insert(string tableName)
			: this()
		{
			TableName = tableName;
		}

		public string TableName
		{
			get;
			set;
		}

		public string[] Columns
		{
			get;
			set;
		}

		public IExpressions Values
		{
			get;
		}

		public ISelectQuery SelectQueryValues
		{
			get;
			set;
		}

		protected override IDbCommand CreateCommand(IDbConnection connection)
		{
			var cmd = base.CreateCommand(connection);

			// Parameters are collected from each value's whole expression tree, nested parameters
			// included, after the base has set the command text.
			foreach (var expr in Values)
				AddParameters(cmd, expr);

			return cmd;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append("INSERT INTO ");
			// The table and column names are appended exactly as given; they are not passed
			// through EscapeObjectName.
			builder.Append(TableName);

			if (Columns != null && Columns.Length != 0)
			{
				builder.Append(" (");
				builder.Append(string.Join(", ", Columns));
				builder.Append(")");
			}

			// A select query, when set, replaces the VALUES list; otherwise table t, columns a, b
			// and values x, y give "INSERT INTO t (a, b) VALUES (x, y)".
			if (SelectQueryValues != null)
			{
				builder.Append(" ");
				builder.Append(SelectQueryValues);
			}
			else
			{
				builder.Append(" VALUES ");
				builder.Append("(");
				bool afterFirst = false;
				foreach (var val in Values)
				{
					if (afterFirst) { builder.Append(", "); }
					else { afterFirst = true; }

					builder.Append(val.ToString(Formatter));
				}
				builder.Append(")");
			}

			return builder.ToString();
		}

		public override object Clone()
		{
			var insert = new Insert(TableName);

			insert.Columns = (string[])Columns.Clone();
			foreach (var val in Values)
				insert.Values.Add((IExpression)val.Clone());
			// The clone gets its own copies of the columns, values and select query, but shares
			// the same Formatter object.
			insert.SelectQueryValues = (ISelectQuery)SelectQueryValues?.Clone();
			insert.Formatter = Formatter;

			return insert;
		}
	}
}
