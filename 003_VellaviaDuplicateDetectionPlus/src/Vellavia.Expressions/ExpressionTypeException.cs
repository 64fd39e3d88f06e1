/*
 * Exception for a type error in an expression, carrying the offending expression alongside the
 * message.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ExpressionTypeException : Exception
    {
        internal ExpressionTypeException(IExpression source, string message)
            : base(message)
        {
            SourceExpression = source;
        }

        public IExpression SourceExpression { get; }
    }
}
