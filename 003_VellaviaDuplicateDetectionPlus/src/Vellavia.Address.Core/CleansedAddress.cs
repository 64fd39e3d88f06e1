/*
 * Adds node data, modification flags and information arrays to a PAF address and exposes it as an
 * IPartialAddress. A static table maps Type strings to PAFAddressElements through the enum
 * members' Description attributes, and the interface ID gets a letter prefix picked from which
 * fields are filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class CleansedAddress : RawPafAddress, IPartialAddress
	{
		private static readonly IDictionary<string, PAFAddressElements> PafElementsByName;
		/// <summary>
		/// Built once by reflection from every enum field carrying a Description attribute; a
		/// repeated description keeps the later field.
		/// </summary>
		static CleansedAddress()
		{
			PafElementsByName = new Dictionary<string, PAFAddressElements>();
			foreach (var field in typeof(PAFAddressElements).GetFields())
			{
				var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
				if (attr != null)
				{
					PafElementsByName[attr.Description] = (PAFAddressElements)field.GetValue(null);
				}
			}
		}
		internal static PAFAddressElements StringToAddressElement(string type)
		{
			return PafElementsByName[type];
		}

		public CleansedAddress() { }
		public CleansedAddress(CleansedAddress clone)
			: base(clone)
		{
			Flags = clone.Flags;
		}
		public CleansedAddress(RawPafAddress clone)
			: base(clone) { }
		public string NodeText { get; set; }
		public string Type { get; set; }
		public PAFAddressElements AddressElement { get { return StringToAddressElement(Type); } }
		public uint DescendantCount { get; set; }
		public ModificationType Flags { get; set; }

		public string[] LeadingInformation { get; set; }
		public string[] NonLeadingInformation { get; set; }
		public string[] AliasInformation { get; set; }
		public IPafAddress MatchedInput { get; set; }
		string IPartialAddress.ID
		{
			get
			{
				// Prefix order is A when either key is non-zero, else T when any thoroughfare or
				// building field is set, else L; e.g. keys 0, BuildingNumber 12 and NodeID 7 give
				// "T7".
				if (AddressKey != 0 || OrganisationKey != 0)
				{
					return "A" + NodeID;
				}
				else if (!string.IsNullOrEmpty(ThoroughfareName) || !string.IsNullOrEmpty(BuildingName) || BuildingNumber != 0)
				{
					return "T" + NodeID;
				}
				else
				{
					return "L" + NodeID;
				}
			}
		}
	}
}
