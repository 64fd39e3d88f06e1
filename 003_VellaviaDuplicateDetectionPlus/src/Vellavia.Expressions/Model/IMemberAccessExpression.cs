using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IMemberAccessExpression : IExpression
	{
		/// <summary />
		Type CheckTypes(Type instanceType, IExpressionEnvironment env);

		/// <summary />
		Type CheckTypes(object instance, IExpressionEnvironment env);

		/// <summary />
		object Evaluate(object instance, IExpressionEnvironment env);
	}
}
