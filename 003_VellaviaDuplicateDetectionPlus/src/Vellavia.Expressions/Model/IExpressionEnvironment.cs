using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary>
	/// The fields and functions an expression is checked and evaluated against.
	/// </summary>
	[ComVisible(true)]
	public interface IExpressionEnvironment
	{
		/// <summary />
		IEnvironmentFields Fields { get; }

		/// <summary />
		IEnvironmentFunctions Functions { get; }
	}
}
