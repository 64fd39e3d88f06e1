using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary>
	/// A function that accumulates over the evaluations of one expression.
	/// </summary>
	[ComVisible(true)]
	public interface IEnvironmentAggregateFunction : IEnvironmentFunction
	{
		/// <summary />
		void Reset();

		/// <summary />
		object State { get; set; }
	}
}
