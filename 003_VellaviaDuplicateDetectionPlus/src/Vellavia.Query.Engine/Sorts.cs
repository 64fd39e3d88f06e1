/*
 * Holds sort terms in priority order and renders them as "ORDER BY a ASC, b DESC", or as an empty
 * string when there are none.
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
    public class Sorts : List<ISort>, ISorts
    {
        public Sorts() { }

        public override string ToString()
        {
            if (Count == 0) return "";

            return "ORDER BY " + String.Join(", ", this);
        }
    }
}
