/*
 * A cleansed address whose postcode handling and partial formatting use the Eircode system, with a
 * one-line description built from the Eircode formatter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Formatting;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class EircodeCleansedAddress : CleansedAddress, IPartialAddress
	{
		public EircodeCleansedAddress(RawPafAddress clone)
			: base(clone)
		{
			PostcodeSystem = EircodeSystem.Instance;
			PartialAddressFormatter = DefaultAddressFormatter;
		}
		string IPartialAddress.Description
		{
			get
			{
				// Empty lines are dropped before joining, so e.g. "1 Main St", "", "Dublin" gives
				// "1 Main St, Dublin".
				List<string> description = new List<string>(new EircodeDefaultFormatter().Format(this));
				description.RemoveAll(string.IsNullOrEmpty);
				return string.Join(", ", description.ToArray());
			}
		}

		private static readonly IAddressFormatter DefaultAddressFormatter = new EircodeDefaultFormatter();
	}
}
