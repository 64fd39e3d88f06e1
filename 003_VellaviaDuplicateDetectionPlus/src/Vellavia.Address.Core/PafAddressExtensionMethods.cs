/*
 * Adds field access by enum, blank tests, consistency tests and conversions to any IPafAddress.
 * GetElement and SetElement map each PAFAddressElements value to one property, with Town mapped to
 * Locality, and throw for any value not listed. The blank tests nest: IsBlank needs both
 * organisation and address blank, and IsAddressBlank builds on the premise, thoroughfare and
 * locality tests. The consistency tests treat an empty field on either side as matching anything,
 * so they report whether two partial addresses conflict on any field both have filled.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public static class PafAddressExtensionMethods
	{
		/// <summary>
		/// Read counterpart of SetElement; both switches must list the same members, or an element
		/// readable here could not be written there.
		/// </summary>
		public static string GetElement(this IPafAddress address, PAFAddressElements element)
		{
			switch (element)
			{
					case PAFAddressElements.Postcode:
						return address.Postcode;
					case PAFAddressElements.County:
						return address.County;
					case PAFAddressElements.Town:
						return address.Locality;
					case PAFAddressElements.DepLocality:
						return address.DependantLocality;
					case PAFAddressElements.DblDepLocality:
						return address.DoubleDependantLocality;
					case PAFAddressElements.Thoroughfare:
						return address.Thorofare;
					case PAFAddressElements.DependentThoroughfare:
						return address.DependantThorofare;
					case PAFAddressElements.BuildingNumber:
						return address.BuildingNo;
					case PAFAddressElements.BuildingName:
						return address.BuildingName;
					case PAFAddressElements.SubBuildingName:
						return address.SubBuildingName;
					case PAFAddressElements.POBox:
						return address.PoBox;
					case PAFAddressElements.OrganisationName:
						return address.Organisation;
					case PAFAddressElements.DepartmentName:
						return address.Department;
					// Reached for enum values that have no case, such as an integer cast to
					// PAFAddressElements.
					default:
						throw new ArgumentOutOfRangeException("element");
			}
		}

		/// <summary>
		/// Stores the value exactly as given, null included, with no normalizing.
		/// </summary>
		public static void SetElement(this IPafAddress address, PAFAddressElements element, string value)
		{
			switch (element)
			{
					case PAFAddressElements.Postcode:
						address.Postcode = value;
						break;
					case PAFAddressElements.County:
						address.County = value;
						break;
					case PAFAddressElements.Town:
						address.Locality = value;
						break;
					case PAFAddressElements.DepLocality:
						address.DependantLocality = value;
						break;
					case PAFAddressElements.DblDepLocality:
						address.DoubleDependantLocality = value;
						break;
					case PAFAddressElements.Thoroughfare:
						address.Thorofare = value;
						break;
					case PAFAddressElements.DependentThoroughfare:
						address.DependantThorofare = value;
						break;
					case PAFAddressElements.BuildingNumber:
						address.BuildingNo = value;
						break;
					case PAFAddressElements.BuildingName:
						address.BuildingName = value;
						break;
					case PAFAddressElements.SubBuildingName:
						address.SubBuildingName = value;
						break;
					case PAFAddressElements.POBox:
						address.PoBox = value;
						break;
					case PAFAddressElements.OrganisationName:
						address.Organisation = value;
						break;
					case PAFAddressElements.DepartmentName:
						address.Department = value;
						break;
					default:
						throw new ArgumentOutOfRangeException("element");
			}
		}

		/// <summary>
		/// True only when all fourteen organisation and address fields checked below are null or
		/// empty.
		/// </summary>
		public static bool IsBlank(this IPafAddress address)
		{
			return address.IsOrganisationBlank() && address.IsAddressBlank();
		}

		public static bool IsOrganisationBlank(this IPafAddress address)
		{
			return String.IsNullOrEmpty(address.Organisation) && String.IsNullOrEmpty(address.Department);
		}

		public static bool IsAddressBlank(this IPafAddress address)
		{
			// County, Postcode and Dps belong to no grouped test, so they are checked directly
			// here.
			return address.IsPremiseBlank() && address.IsThorofareBlank() && address.IsLocalityBlank() &&
				String.IsNullOrEmpty(address.County) && String.IsNullOrEmpty(address.Postcode) && String.IsNullOrEmpty(address.Dps);
		}

		public static bool IsPremiseBlank(this IPafAddress address)
		{
			return String.IsNullOrEmpty(address.SubBuildingName) && String.IsNullOrEmpty(address.BuildingName) &&
				String.IsNullOrEmpty(address.BuildingNo) && String.IsNullOrEmpty(address.PoBox);
		}

		public static bool IsThorofareBlank(this IPafAddress address)
		{
			return String.IsNullOrEmpty(address.Thorofare) && String.IsNullOrEmpty(address.DependantThorofare);
		}

		public static bool IsLocalityBlank(this IPafAddress address)
		{
			return String.IsNullOrEmpty(address.Locality) && String.IsNullOrEmpty(address.DependantLocality) &&
				String.IsNullOrEmpty(address.DoubleDependantLocality);
		}

		/// <summary>
		/// Both halves must hold, each using the field rule described on IsAddressConsistent.
		/// </summary>
		public static bool IsConsistent(this IPafAddress address, IPafAddress compare)
		{
			return address.IsAddressConsistent(compare) && address.IsOrganisationConsistent(compare);
		}

		/// <summary>
		/// A field pair passes when either side is null or empty or both are equal by ordinal,
		/// case-sensitive ==, unlike PafAddress.Equals, e.g. Locality "ALPHA" against "" passes and
		/// "Alpha" against "ALPHA" fails. The relation is not transitive: an address empty in a
		/// field agrees with two others that disagree with each other there.
		/// </summary>
		public static bool IsAddressConsistent(this IPafAddress address, IPafAddress compare)
		{
			return (String.IsNullOrEmpty(address.SubBuildingName) || String.IsNullOrEmpty(compare.SubBuildingName) || address.SubBuildingName == compare.SubBuildingName)
				&& (String.IsNullOrEmpty(address.BuildingName) || String.IsNullOrEmpty(compare.BuildingName) || address.BuildingName == compare.BuildingName)
				&& (String.IsNullOrEmpty(address.BuildingNo) || String.IsNullOrEmpty(compare.BuildingNo) || address.BuildingNo == compare.BuildingNo)
				&& (String.IsNullOrEmpty(address.PoBox) || String.IsNullOrEmpty(compare.PoBox) || address.PoBox == compare.PoBox)
				&& (String.IsNullOrEmpty(address.DependantThorofare) || String.IsNullOrEmpty(compare.DependantThorofare) || address.DependantThorofare == compare.DependantThorofare)
				&& (String.IsNullOrEmpty(address.Thorofare) || String.IsNullOrEmpty(compare.Thorofare) || address.Thorofare == compare.Thorofare)
				&& (String.IsNullOrEmpty(address.DoubleDependantLocality) || String.IsNullOrEmpty(compare.DoubleDependantLocality) || address.DoubleDependantLocality == compare.DoubleDependantLocality)
				&& (String.IsNullOrEmpty(address.DependantLocality) || String.IsNullOrEmpty(compare.DependantLocality) || address.DependantLocality == compare.DependantLocality)
				&& (String.IsNullOrEmpty(address.Locality) || String.IsNullOrEmpty(compare.Locality) || address.Locality == compare.Locality)
				&& (String.IsNullOrEmpty(address.County) || String.IsNullOrEmpty(compare.County) || address.County == compare.County)
				&& (String.IsNullOrEmpty(address.Postcode) || String.IsNullOrEmpty(compare.Postcode) || address.Postcode == compare.Postcode)
				&& (String.IsNullOrEmpty(address.Dps) || String.IsNullOrEmpty(compare.Dps) || address.Dps == compare.Dps)
			;
		}

		/// <summary>
		/// The same empty-or-equal rule, applied to Organisation and Department only.
		/// </summary>
		public static bool IsOrganisationConsistent(this IPafAddress address, IPafAddress compare)
		{
			return (String.IsNullOrEmpty(address.Organisation) || String.IsNullOrEmpty(compare.Organisation) || address.Organisation == compare.Organisation)
				&& (String.IsNullOrEmpty(address.Department) || String.IsNullOrEmpty(compare.Department) || address.Department == compare.Department);
		}

		/// <summary>
		/// Rewrites null fields to "" on the given object itself and returns that same object so
		/// calls can be chained; a null address throws.
		/// </summary>
		public static IPafAddress NonNullify(this IPafAddress address)
		{
			address.Department = address.Department ?? "";
			address.Organisation = address.Organisation ?? "";
			address.SubBuildingName = address.SubBuildingName ?? "";
			address.BuildingName = address.BuildingName ?? "";
			address.BuildingNo = address.BuildingNo ?? "";
			address.PoBox = address.PoBox ?? "";
			address.DependantThorofare = address.DependantThorofare ?? "";
			address.Thorofare = address.Thorofare ?? "";
			address.DoubleDependantLocality = address.DoubleDependantLocality ?? "";
			address.DependantLocality = address.DependantLocality ?? "";
			address.Locality = address.Locality ?? "";
			address.County = address.County ?? "";
			address.Postcode = address.Postcode ?? "";
			address.Dps = address.Dps ?? "";
			return address;
		}

		/// <summary>
		/// Returns the fields in a fixed order, Department at index 0 through Dps at index 13, the
		/// same order the PafAddress copy constructor uses; nulls stay null, so call NonNullify
		/// first when empty strings are needed.
		/// </summary>
		public static string[] ToStringArray(this IPafAddress address)
		{
			return new String[] {
				address.Department,
				address.Organisation,
				address.SubBuildingName,
				address.BuildingName,
				address.BuildingNo,
				address.PoBox,
				address.DependantThorofare,
				address.Thorofare,
				address.DoubleDependantLocality,
				address.DependantLocality,
				address.Locality,
				address.County,
				address.Postcode,
				address.Dps,
			};
		}
	}
}
