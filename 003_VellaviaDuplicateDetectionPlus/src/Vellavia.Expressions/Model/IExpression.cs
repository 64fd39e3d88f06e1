using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary>
	/// An expression of the expression language: checked and evaluated against an <see cref="IExpressionEnvironment"/>.
	/// </summary>
	[ComVisible(true)]
	public interface IExpression : ICloneable
	{
		/// <summary />
		Type CheckTypes(IExpressionEnvironment env);

		/// <summary />
		object Evaluate(IExpressionEnvironment env);

		/// <summary />
		IExpressions Children { get; }

		/// <summary />
		string ToString(IExpressionFormatter formatter);

		/// <summary />
		int StartLineIndex { get; set; }

		/// <summary />
		int StartCharIndex { get; set; }

		/// <summary />
		int EndLineIndex { get; set; }

		/// <summary />
		int EndCharIndex { get; set; }
	}
}
