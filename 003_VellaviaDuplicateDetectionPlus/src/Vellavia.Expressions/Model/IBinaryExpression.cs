using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IBinaryExpression : IExpression
	{
		/// <summary />
		IExpression LHS { get; }

		/// <summary />
		IExpression RHS { get; }
	}
}
