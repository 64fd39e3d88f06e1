/*
 * Holds one address as fifteen settable string fields and gives it value equality. The copy
 * constructor reads every field from any IPafAddress. Equals and GetHashCode share one rule: null
 * counts as empty and text is compared case-insensitively under the invariant culture, so two
 * addresses differing only in case or in null versus empty are equal and hash alike, which lets
 * them serve as dictionary keys or set members.
 */
using System;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class PafAddress : IPafAddress
	{
		public PafAddress()
		{}

		/// <summary>
		/// Copies field by field from a source that must not be null; since the fields are strings,
		/// later changes to either object leave the other as it was.
		/// </summary>
		public PafAddress(IPafAddress clone)
		{
			Department = clone.Department;
			Organisation = clone.Organisation;
			SubBuildingName = clone.SubBuildingName;
			BuildingName = clone.BuildingName;
			BuildingNo = clone.BuildingNo;
			PoBox = clone.PoBox;
			DependantThorofare = clone.DependantThorofare;
			Thorofare = clone.Thorofare;
			DoubleDependantLocality = clone.DoubleDependantLocality;
			DependantLocality = clone.DependantLocality;
			Locality = clone.Locality;
			County = clone.County;
			Postcode = clone.Postcode;
			Dps = clone.Dps;
			CountryISO2 = clone.CountryISO2;
		}

		public string Department { get; set; }

		public string Organisation { get; set; }

		public string SubBuildingName { get; set; }

		public string BuildingName { get; set; }

		public string BuildingNo { get; set; }

		public string PoBox { get; set; }

		public string DependantThorofare { get; set; }

		public string Thorofare { get; set; }

		public string DoubleDependantLocality { get; set; }

		public string DependantLocality { get; set; }

		public string Locality { get; set; }

		public string County { get; set; }

		public string Postcode { get; set; }

		public string Dps { get; set; }

		public string CountryISO2 { get; set; }

		/// <summary>
		/// Accepts any IPafAddress, not only this class, and gives false for null or any other
		/// type, e.g. Postcode null against "" matches, and "ab1" against "AB1" matches.
		/// </summary>
		public override bool Equals(object obj)
		{
			IPafAddress other = obj as IPafAddress;
			if (other == null)
				return false;

			return StringComparer.InvariantCultureIgnoreCase.Compare(this.Department ?? "", other.Department ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.Organisation ?? "", other.Organisation ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.SubBuildingName ?? "", other.SubBuildingName ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.BuildingName ?? "", other.BuildingName ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.BuildingNo ?? "", other.BuildingNo ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.PoBox ?? "", other.PoBox ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.DependantThorofare ?? "", other.DependantThorofare ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.Thorofare ?? "", other.Thorofare ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.DoubleDependantLocality ?? "", other.DoubleDependantLocality ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.DependantLocality ?? "", other.DependantLocality ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.Locality ?? "", other.Locality ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.County ?? "", other.County ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.Postcode ?? "", other.Postcode ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.Dps ?? "", other.Dps ?? "") == 0
				&& StringComparer.InvariantCultureIgnoreCase.Compare(this.CountryISO2 ?? "", other.CountryISO2 ?? "") == 0
			;
		}

		/// <summary>
		/// XORs per-field hashes from the same comparer Equals uses, so equal objects always hash
		/// alike; XOR ignores field order, so values swapped between two fields collide, which only
		/// costs lookup speed.
		/// </summary>
		public override int GetHashCode()
		{
			StringComparer c = StringComparer.InvariantCultureIgnoreCase;
			return c.GetHashCode(this.Department ?? "") ^ c.GetHashCode(this.Organisation ?? "")
				^ c.GetHashCode(this.SubBuildingName ?? "") ^ c.GetHashCode(this.BuildingName ?? "")
				^ c.GetHashCode(this.BuildingNo ?? "") ^ c.GetHashCode(this.PoBox ?? "")
				^ c.GetHashCode(this.DependantThorofare ?? "") ^ c.GetHashCode(this.Thorofare ?? "")
				^ c.GetHashCode(this.DoubleDependantLocality ?? "") ^ c.GetHashCode(this.DependantLocality ?? "")
				^ c.GetHashCode(this.Locality ?? "") ^ c.GetHashCode(this.County ?? "")
				^ c.GetHashCode(this.Postcode ?? "") ^ c.GetHashCode(this.Dps ?? "")
				^ c.GetHashCode(this.CountryISO2 ?? "");
		}
	}
}
