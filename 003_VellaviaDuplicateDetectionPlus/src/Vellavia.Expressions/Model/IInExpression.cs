using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IInExpression : IExpression
	{
		/// <summary />
		IExpression Value { get; }

		/// <summary />
		IExpression[] ValueList { get; }
	}
}
