/*
 * Plain environment with an empty field collection, case-sensitive unless false is passed, and the
 * default function set, which is always case-sensitive.
 */
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ExpressionEnvironment : IExpressionEnvironment
    {
        public ExpressionEnvironment() : this(true)
        { }

        public ExpressionEnvironment(bool caseSensitive)
        {
            Fields = new Fields(caseSensitive);
            Functions = new Functions();
        }

        public IEnvironmentFields Fields { get; }
        public IEnvironmentFunctions Functions { get; }
    }
}
