using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IParameterExpression : IExpression
	{
		/// <summary />
		string ParameterName { get; set; }

		/// <summary />
		object Value { get; }
	}
}
