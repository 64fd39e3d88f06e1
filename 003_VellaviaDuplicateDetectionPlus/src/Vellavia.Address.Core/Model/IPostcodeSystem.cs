/*
 * Postcode handling: outcode, the sub-postcode two postcodes share, and sort and display formats.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IPostcodeSystem
	{
		string GetCommonSubPostcode(string postcode1, string postcode2);

		string GetOutcode(string postcode);

		string ToSortFormat(string postcode);

		string ToDisplayFormat(string postcode);

		bool UseOutcodeForPartialAddresses { get; }
	}
}
