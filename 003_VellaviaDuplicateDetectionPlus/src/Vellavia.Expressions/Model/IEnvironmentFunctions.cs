using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IEnvironmentFunctions : IList<IEnvironmentFunction>
	{
		/// <summary />
		IEnvironmentFunction[] this[string name] { get; }

		/// <summary />
		IEnvironmentFunction[] this[Type type, string name] { get; }

		/// <summary />
		IEnvironmentFunction[] this[object instance, string name] { get; }
	}
}
