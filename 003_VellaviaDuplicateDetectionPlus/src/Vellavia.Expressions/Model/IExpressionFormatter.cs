using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary>
	/// Formats the expression types it handles (ToString(IExpressionFormatter)).
	/// </summary>
	[ComVisible(true)]
	public interface IExpressionFormatter
	{
		/// <summary />
		bool Handles(Type type);

		/// <summary />
		string Format(IExpression expression);

		/// <summary />
		string EscapeObjectName(string name);
	}
}
