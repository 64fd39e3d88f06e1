using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IEnvironmentFields : IList<IEnvironmentField>
	{
		/// <summary />
		IEnvironmentField this[string name] { get; }

		/// <summary />
		IEnvironmentField this[Type type, string name] { get; }

		/// <summary />
		IEnvironmentField this[object instance, string name] { get; }

		/// <summary />
		bool TryGetValue(string name, out IEnvironmentField field);
	}
}
