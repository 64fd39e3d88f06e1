using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// The elements an Irish (Eircode) address requires when it is formatted.
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum EircodeFormatting
	{
		/// <summary>
		/// Each member is one separate bit, so requirements combine with |; None (0) means no
		/// element is required.
		/// </summary>
		None = 0,
		DepartmentRequired = 0x1,
		OrganisationNameRequired = 0x2,
		SubBuildingNameRequired = 0x4,
		SubBuildingNameFullAddressLine = 0x8,
		BuildingNameRequired = 0x10,
		BuildingNumberRequired = 0x20,
		BuildingGroupRequired = 0x40,
		SecondaryThoroughfareRequired = 0x80,
		PrimaryThoroughfareRequired = 0x100,
		SecondaryLocalityRequired = 0x200,
		PrimaryLocalityRequired = 0x400,
		PostTownRequired = 0x800,
		CountyRequired = 0x1000
	}
}
