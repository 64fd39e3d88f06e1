/*
 * Wraps one child expression under a name. Type checking and evaluation pass straight through to
 * the child, so the alias only matters when the expression is turned back into text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class AliasExpression: Expression, IAliasExpression
	{
		/// <summary />
		public AliasExpression() { }

		/// <summary />
		public AliasExpression(IExpression expression, string alias):
			base(expression)
		{
			Alias = alias;
		}

		/// <summary />
		public string Alias { get; set; }

		/// <summary />
		public IExpression Child
		{
			get
			{
				// A child must already be at index 0; an alias built with the parameterless
				// constructor has none until one is added.
				return Children[0];
			}

			set
			{
				Children[0] = value;
			}
		}

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			return Children[0].CheckTypes(env);
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			return Children[0].Evaluate(env);
		}

		/// <summary />
		public override string ToString(IExpressionFormatter formatter)
		{
			// Unlike the plain ToString below, this passes the alias through the formatter's
			// escaping.
			return Children[0].ToString(formatter) + " AS " + formatter.EscapeObjectName(Alias);
		}

		/// <summary />
		public override string ToString()
		{
			return Children[0] + " AS " + Alias;
		}
	
		/// <summary />
		public override object Clone()
		{
			var result = (AliasExpression) base.Clone();
			result.Alias = Alias;
			return result;
		}
	}
}
