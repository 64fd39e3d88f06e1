using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// The fields of a <see cref="RawPafAddress"/>, as a bitmask of the fields two addresses have in common or not.
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum AddressFields
	{
		None = 0,
		AddressKey = 0x1,
		OrgKey = 0x2,
		PostcodeType = 0x4,
		Postcode = 0x8,
		Organisation = 0x10,
		Department = 0x20,
		BuildingNumber = 0x40,
		SubBuildingName = 0x80,
		BuildingName = 0x100,
		DepThorofareName = 0x200,
		DepThorofareDesc = 0x400,
		ThorofareName = 0x800,
		ThorofareDesc = 0x1000,
		DblDepLocality = 0x2000,
		DepLocality = 0x4000,
		Locality = 0x8000,
		DPS = 0x10000,
		POBox = 0x20000,
		PostalCounty = 0x40000,
		TraditionalCounty = 0x80000,
		AdminCounty = 0x100000,
		Point = 0x200000,
		/// <summary>
		/// All is the 22 bits 0x1 through 0x200000 (2^22 - 1); a new field needs a new bit and a
		/// wider All.
		/// </summary>
		All = 0x3FFFFF
	}
}
