/*
 * A PAF address set up for Eircodes: both constructors point PostcodeSystem at the shared
 * EircodeSystem instance and PartialAddressFormatter at one static EircodeDefaultFormatter, while
 * FormattingFlags holds the chosen formatting.
 */
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Formatting;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class EircodeAddress : RawPafAddress
	{
		public EircodeAddress()
		{
			PostcodeSystem = EircodeSystem.Instance;
			PartialAddressFormatter = DefaultAddressFormatter;
		}

		public EircodeAddress(RawPafAddress clone, EircodeFormatting formatting)
			: base(clone)
		{
			FormattingFlags = formatting;
			PostcodeSystem = EircodeSystem.Instance;
			PartialAddressFormatter = DefaultAddressFormatter;
		}

		public EircodeFormatting FormattingFlags { get; set; }

		private static readonly IAddressFormatter DefaultAddressFormatter = new EircodeDefaultFormatter();
	}
}
