using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IEnvironmentField
	{
		/// <summary />
		string Name { get; }

		/// <summary />
		object Value { get; }

		/// <summary />
		Type FieldType { get; }
	}
}
