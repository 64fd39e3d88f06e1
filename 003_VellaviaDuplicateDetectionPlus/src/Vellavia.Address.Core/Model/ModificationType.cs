using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// What cleansing changed in an address (<see cref="CleansedAddress.Flags"/>).
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum ModificationType
	{
		/// <summary>
		/// None is zero so that a Flags value with no bits set means nothing changed.
		/// </summary>
		None = 0
	}
}
