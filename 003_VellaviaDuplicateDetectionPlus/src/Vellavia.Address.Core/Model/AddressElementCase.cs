using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// The case an address element is converted to by a formatter.
	/// </summary>
	[ComVisible(true)]
	public enum AddressElementCase
	{
		/// <summary>
		/// Members take implicit values 0 to 4, so inserting or reordering one renumbers the rest.
		/// </summary>
		CountryDefault,
		Invariant,
		Proper,
		Upper,
		Lower
	}
}
