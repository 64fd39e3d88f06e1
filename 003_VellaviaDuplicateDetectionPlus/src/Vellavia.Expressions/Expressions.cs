/*
 * List of expressions whose text form joins each item's own text with commas, for example "a, b".
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class Expressions : List<IExpression>, IExpressions
    {
        public override string ToString()
        {
            return string.Join(", ", this);
        }
    }
}
