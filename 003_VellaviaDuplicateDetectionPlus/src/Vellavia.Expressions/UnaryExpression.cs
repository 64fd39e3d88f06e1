/*
 * Base for operators with one operand, held as Children[0]. By default the type and value are the
 * child's, and subclasses override either to change them.
 */
using Vellavia.Expressions.Model;
using System.Runtime.InteropServices;
using System;

namespace Vellavia.Expressions
{
	[ComVisible(true)]
	public abstract class UnaryExpression : Expression, IUnaryExpression
	{
		protected UnaryExpression() : base()
		{
		}

		protected UnaryExpression(IExpression child)
			: base(new IExpression[] { child })
		{
		}

		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return Child.CheckTypes(env);
		}

		public override object Evaluate(IExpressionEnvironment env)
		{
			return Child.Evaluate(env);
		}

		public IExpression Child { get { return Children[0]; } set { Children[0] = value; } }
	}
}
