using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IAliasExpression : IExpression
	{
		/// <summary />
		string Alias { get; }

		/// <summary />
		IExpression Child { get; }
	}
}
