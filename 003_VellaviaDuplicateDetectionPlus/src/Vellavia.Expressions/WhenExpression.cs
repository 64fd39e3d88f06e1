/*
 * One branch of a case-style construct: with a When condition it prints as WHEN ... THEN ..., and
 * with When null it is the ELSE branch. Its type and value are those of Value.
 */
using Vellavia.Expressions.Model;
using System.Runtime.InteropServices;
using System;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public class WhenExpression : Expression, IWhenExpression
	{
		public WhenExpression() : base()
		{ }

		public WhenExpression(IExpression when, IExpression value)
			: base(new IExpression[] { when, value })
		{ }

        public override Type CheckTypes(IExpressionEnvironment env)
        {
	        // When is type-checked but its type does not affect the result, and Evaluate never
	        // evaluates it.
	        if (When != null)
				When.CheckTypes(env);

	        return Value.CheckTypes(env);
        }

        public override object Evaluate(IExpressionEnvironment env)
        {
            return Value.Evaluate(env);
        }

        public IExpression When { get { return Children[0]; } set { Children[0] = value; } }
        public IExpression Value { get { return Children[1]; } set { Children[1] = value; } }
		
		public override string ToString()
		{
			if (When != null)
				return String.Format("WHEN {0} THEN {1}", When, Value);
			else
				return String.Format("ELSE {0}", Value);
		}
	}
}
