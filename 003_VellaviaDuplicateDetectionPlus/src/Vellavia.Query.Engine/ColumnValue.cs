/*
 * Pairs a column name with the expression assigned to it, as one entry of an UPDATE SET list, and
 * renders it as "name = value" either through an expression formatter or through plain ToString.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class ColumnValue : IColumnValue
    {
        public ColumnValue() { }

        public ColumnValue(string name, IExpression value)
        {
            ColumnName = name;
            Value = value;
        }

        public string ColumnName { get; set; }
        public IExpression Value { get; set; }

        public string ToString(IExpressionFormatter formatter)
        {
            return ColumnName + " = " + Value.ToString(formatter);
        }

        public override string ToString()
        {
            return String.Format("{0} = {1}", ColumnName, Value);
        }

        /// <summary>
        /// Copies the expression through its own Clone, while the name string is reused.
        /// </summary>
        public virtual object Clone()
        {
            return new ColumnValue(ColumnName, (IExpression)Value.Clone());
        }
    }
}
