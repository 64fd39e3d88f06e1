/*
 * Holds assignments in insertion order and renders them comma-separated, e.g. two entries give "a
 * = 1, b = 2"; the formatter overload passes the formatter on to each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.Query.Engine
{
    [ComVisible(true)]
    public class ColumnValues : List<IColumnValue>, IColumnValues
    {
        public string ToString(IExpressionFormatter formatter)
        {
            return String.Join(", ", this.Select(cv => cv.ToString(formatter)));
        }

        public override string ToString()
        {
            return String.Join(", ", this);
        }
    }
}
