/*
 * String elements of a PAF address; PafAddressScorer normalises them and treats an empty string as
 * a missing element.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IPafAddress
	{
		string Department { get; set; }

		string Organisation { get; set; }

		string SubBuildingName { get; set; }

		string BuildingName { get; set; }

		string BuildingNo { get; set; }

		string PoBox { get; set; }

		string DependantThorofare { get; set; }

		string Thorofare { get; set; }

		string DoubleDependantLocality { get; set; }

		string DependantLocality { get; set; }

		string Locality { get; set; }

		string County { get; set; }

		string Postcode { get; set; }

		/// <summary>
		/// When both addresses have a Postcode and a Dps, PafAddressScorer compares this pair
		/// instead of their premises and streets.
		/// </summary>
		string Dps { get; set; }

		string CountryISO2 { get; set; }
	}
}
