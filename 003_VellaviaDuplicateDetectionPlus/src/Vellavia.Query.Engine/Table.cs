/*
 * Names a table, with an optional alias, as a query data source and renders it as "name AS alias",
 * escaping both parts through the query formatter when one is given.
 */
#region

using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

#endregion

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class Table : ITable
    {
        public Table()
        {
        }

        public Table(string tableName)
        {
            Name = tableName;
        }

        public Table(string tableName, string alias)
            : this(tableName)
        {
            Alias = alias;
        }

        public string Name { get; set; }
        public string Alias { get; set; }
        public bool NoLock { get; set; }

        public string ToString(IQueryFormatter formatter)
        {
            string str = formatter != null ? formatter.EscapeObjectName(Name) : Name;

            // The alias clause is skipped for a null or empty alias.
            if (!string.IsNullOrEmpty(Alias))
            {
                str += " AS " + (formatter != null ? formatter.EscapeObjectName(Alias) : Alias);
            }

            return str;
        }

        public override string ToString()
        {
            return ToString((IQueryFormatter)null);
        }

        public virtual object Clone()
        {
            // NoLock is not part of the rendered text, but the copy keeps it.
            return new Table(Name, Alias) { NoLock = NoLock };
        }
    }
}
