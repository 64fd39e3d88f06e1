/*
 * Supplies the UK postcode rules as one shared instance, passing each call to the Postcode parser
 * and converters. Its outcode setting makes RawPafAddress.Description show only the outcode.
 */
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class UKPostcodeSystem : IPostcodeSystem
	{
		#region IPostcodeSystem Members

		public string GetCommonSubPostcode(string postcode1, string postcode2)
		{
			Postcode pc1 = Postcode.Parse(postcode1, true), pc2 = Postcode.Parse(postcode2, true);
			return pc1.GetCommonSubPostcode(pc2).ToSortFormat();
		}

		public string GetOutcode(string postcode)
		{
			return Postcode.Parse(postcode, true).Outcode;
		}

		public string ToSortFormat(string postcode)
		{
			return Postcode.ConvertPostcodeToSortFormat(postcode, true);
		}

		public string ToDisplayFormat(string postcode)
		{
			return Postcode.ConvertPostcodeToDisplayFormat(postcode, true);
		}

		public bool UseOutcodeForPartialAddresses
		{
			get { return true; }
		}

		#endregion

		/// <summary>
		/// The private constructor makes this the only instance.
		/// </summary>
		public static UKPostcodeSystem Instance { get; } = new UKPostcodeSystem();

		private UKPostcodeSystem() { }
	}
}
