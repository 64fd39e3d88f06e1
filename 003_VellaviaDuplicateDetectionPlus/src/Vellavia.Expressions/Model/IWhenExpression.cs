using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IWhenExpression : IExpression
	{
		/// <summary />
		IExpression When { get; }

		/// <summary />
		IExpression Value { get; }
	}
}
