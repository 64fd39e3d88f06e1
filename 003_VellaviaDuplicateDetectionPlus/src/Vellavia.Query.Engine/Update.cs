/*
 * Models an UPDATE statement made of a table name, column assignments and an optional filter,
 * rendered through the query's formatter as "UPDATE table SET a = x WHERE filter". CreateCommand
 * gathers parameters from the assigned values and then from the filter, the same order in which
 * they appear in the text.
 */
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class Update : Query, IUpdate
    {
        public Update()
        {
            Values = new ColumnValues();
        }

        public Update(string name) : this()
        {
            TableName = name;
        }

        public string TableName { get; set; }
        public IColumnValues Values {get;}
        public IExpression Filter { get; set; }

        protected override IDbCommand CreateCommand(IDbConnection connection)
        {
            var cmd = base.CreateCommand(connection);

            foreach (var column in Values)
            {
                AddParameters(cmd, column.Value);
            }

            AddParameters(cmd, Filter);

            return cmd;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("UPDATE ");
            // The table name is appended as given, without passing through the formatter.
            sb.Append(TableName);
            sb.Append(" SET ");
            sb.Append(Values.ToString(Formatter));

            if (Filter != null)
            {
                sb.Append(" WHERE ");
                sb.Append(Filter.ToString(Formatter));
            }

            return sb.ToString();
        }

        public override object Clone()
        {
            // The constructor creates a fresh value list, so each assignment is cloned into it,
            // while the formatter is shared.
            var update = new Update(TableName);

            foreach (var v in Values)
            {
                update.Values.Add((IColumnValue)v.Clone());
            }

            if (Filter != null)
            {
                update.Filter = (IExpression)Filter.Clone();
            }

            update.Formatter = Formatter;

            return update;
        }
    }
}
