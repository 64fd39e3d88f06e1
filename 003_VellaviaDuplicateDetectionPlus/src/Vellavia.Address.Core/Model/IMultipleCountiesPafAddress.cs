/*
 * Combines the PAF, partial and geocoded address contracts, adding traditional and administrative
 * counties.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IMultipleCountiesPafAddress : IPafAddress, IPartialAddress, IGeocodedAddress
	{
		string TraditionalCounty { get; set; }

		string AdministrativeCounty { get; set; }
	}
}
