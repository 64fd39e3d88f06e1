/*
 * Pairs an expression with a sort direction and renders it as an ORDER BY term such as "name ASC";
 * any direction other than Ascending renders as DESC.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class Sort : ISort
    {
        public Sort() { }

        public Sort(IExpression expression, ListSortDirection direction)
        {
            Expression = expression;
            Direction = direction;
        }

        public ListSortDirection Direction { get; set; }
        public IExpression Expression { get; set; }

        public override string ToString()
        {
            return Expression + " " + (Direction == ListSortDirection.Ascending ? "ASC" : "DESC");
        }

        public virtual object Clone()
        {
            // The expression is cloned so the copy can be changed on its own; the direction is a
            // plain value.
            return new Sort((IExpression)Expression.Clone(), Direction);
        }
    }
}
