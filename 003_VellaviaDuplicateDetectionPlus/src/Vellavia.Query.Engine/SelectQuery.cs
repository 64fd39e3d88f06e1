/*
 * Models a SELECT statement with fields, source, filter, grouping, sorting, paging and an optional
 * chained UNION, and turns it into SQL text and a command. When a formatter is set, ToString hands
 * the whole query to it; otherwise it builds the text itself, using TOP for a plain limit and a
 * ROW_NUMBER subquery when rows are skipped. CreateCommand builds the base command, then collects
 * parameters from this query and, recursively, from every chained union. Clone produces a separate
 * copy of every field, group, sort, filter, data source and union.
 */
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class SelectQuery : Query, ISelectQuery
    {
        public SelectQuery()
        {
            // int.MaxValue stands for no limit; ToString emits TOP only when the limit differs
            // from it.
            Limit = int.MaxValue;
            Fields = new Expressions.Expressions();
            Sorts = new Sorts();
            Groups = new Expressions.Expressions();
        }

        public bool Distinct { get; set; }
        public int Limit { get; set; }
        public int Skip { get; set; }
        public IExpressions Fields { get; }
        public IDataSource DataSource { get; set; }
        public IExpression Filter { get; set; }
        public ISorts Sorts { get; }
        public IExpressions Groups { get; }
        public ISelectQuery Union { get; set; }
        public UnionMethod UnionMethod { get; set; }

        protected override IDbCommand CreateCommand(IDbConnection connection)
        {
            var cmd = base.CreateCommand(connection);
            AddParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Recursively adds the parameters from all sub-queries to the command.
        /// </summary>
        /// <param name="command"></param>
        public void AddParameters(IDbCommand command)
        {
            foreach (var expr in Fields)
            {
                AddParameters(command, expr);
            }

            // Parameters are gathered in this order: fields, then filter, then data source, then
            // the chained union.
            AddParameters(command, Filter);
            AddParameters(command, DataSource);

            if (Union != null)
            {
                Union.AddParameters(command);
            }
        }

        public override string ToString()
        {
            if (Formatter != null)
            {
                return Formatter.Format(this);
            }

            var sb = new StringBuilder();

            sb.Append("SELECT");

            if (Distinct)
            {
                sb.Append(" DISTINCT");
            }

            // TOP is used only without skipping; with Skip set, the limit goes into the row-number
            // range instead.
            if (Limit != int.MaxValue && Skip == 0)
            {
                sb.Append(" TOP ");

                sb.Append(Limit);
            }

            sb.Append(" ");
            sb.Append(Fields);

            if (Skip != 0)
            {
                // Skipping wraps the selection in a subquery that numbers rows by the sort order,
                // so Sorts appears both inside OVER and at the end.
                sb.Append(" FROM (SELECT ");
                sb.Append(Fields);
                sb.Append(", ROW_NUMBER() OVER (");
                sb.Append(Sorts);
                sb.Append(") AS rownum");
            }

            if (DataSource != null)
            {
                sb.Append(" FROM ");
                sb.Append(DataSource);
            }

            if (Filter != null)
            {
                sb.Append(" WHERE ");
                sb.Append(Filter);
            }

            if (Groups.Count > 0)
            {
                sb.Append(" GROUP BY ");
                sb.Append(Groups);
            }

            if (Skip != 0)
            {
                // The long cast keeps the upper bound from overflowing: Skip 20 with Limit 10
                // gives BETWEEN 21 and 30, and Skip 5 with the default limit gives 6 and
                // 2147483652.
                sb.AppendFormat(") AS seq WHERE seq.rownum BETWEEN {0} and {1}", Skip + 1, (long)Skip + Limit);
            }

            if (Union != null)
            {
                sb.Append(" UNION ");
                if (UnionMethod == UnionMethod.All)
                {
                    sb.Append("ALL ");
                }

                // The union query renders itself through its own ToString, so a chain of unions
                // expands recursively.
                sb.Append(Union);
            }

            if (Sorts.Count > 0)
            {
                sb.Append(" ");
                sb.Append(Sorts);
            }

            return sb.ToString();
        }

        public override object Clone()
        {
            var query = new SelectQuery();

            if (DataSource != null)
            {
                query.DataSource = (IDataSource)DataSource.Clone();
            }

            foreach (var field in Fields)
            {
                query.Fields.Add((IExpression)field.Clone());
            }

            if (Filter != null)
            {
                query.Filter = (IExpression)Filter.Clone();
            }

            // The formatter is assigned, not cloned, so both queries share it.
            query.Formatter = Formatter;
            query.Limit = Limit;
            query.Distinct = Distinct;
            query.Skip = Skip;

            foreach (var group in Groups)
            {
                query.Groups.Add((IExpression)group.Clone());
            }

            foreach (var sort in Sorts)
            {
                query.Sorts.Add((ISort)sort.Clone());
            }

            if (Union != null)
            {
                query.Union = (ISelectQuery)Union.Clone();
            }

            query.UnionMethod = UnionMethod;

            return query;
        }
    }
}
