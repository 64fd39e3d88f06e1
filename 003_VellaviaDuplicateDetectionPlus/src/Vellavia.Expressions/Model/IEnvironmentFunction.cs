using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IEnvironmentFunction
	{
		/// <summary />
		string Name { get; }

		/// <summary />
		object Evaluate(params object[] parameters);

		/// <summary />
		Type ReturnType { get; }

		/// <summary />
		Type[] ParameterTypes { get; }

		/// <summary>
		/// The types of the arguments the function is called with, set once the overload is chosen.
		/// </summary>
		Type[] SuppliedTypes { get; set; }
	}
}
