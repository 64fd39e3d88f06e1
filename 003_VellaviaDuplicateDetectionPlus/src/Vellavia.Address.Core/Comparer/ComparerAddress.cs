using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Location;

namespace Vellavia.Address.Core.Comparer
{
    /// <summary>
    /// Provides comparison of address data.
    /// </summary>
    /// <remarks>
    /// This class is used by address matching.
    /// </remarks>.
    [ComVisible(true)]
    public static class AddressComparer
    {
        /// <summary>
        /// Compares two PAF records and returns whether or not they are considered identical.
        /// </summary>
        /// <param name="baseAddress">The first record to compare.</param>
        /// <param name="newAddress">The second record to compare.</param>
        /// <returns>True if the two PAF data records are considered identical.</returns>
        public static bool CompareAddresses(RawPafAddress baseAddress, RawPafAddress newAddress)
        {
            // Only the field mask is used. No postcode system is passed, so postcodes are compared
            // as whole strings.
            CompareAddresses(baseAddress, newAddress, null, false, out var commonAddress, out var differentAddress,
                out var commonFields, out var differentFields);
            return differentFields == AddressFields.None;
        }

        /// <summary>
        /// Compares two <see cref="RawPafAddress"/> instances.
        /// </summary>
        /// <param name="baseAddress">The first address; this is the address that <paramref name="common"/> and <paramref name="different"/> will inherit their best data from.</param>
        /// <param name="newAddress">The second address.</param>
        /// <param name="serializer">If provided, will be used to calculate the best match on a common portion of the postcode. See remarks.</param>
        /// <param name="calcCommonPostcode">Whether or not the common postcode will be calculated using <paramref name="serializer"/>. Note that <paramref name="serializer"/> must be provided for this to work. If <paramref name="serializer"/> is not provided then this parameter will be ignored.</param>
        /// <param name="common">Will contain the common portions of <paramref name="baseAddress"/> and <paramref name="newAddress"/>. Any postcode used in <paramref name="common"/> will be the most accurate postcode between <paramref name="baseAddress"/>, <paramref name="newAddress"/>, and possibly the calculated common postcode, without saying something inaccurate.</param>
        /// <param name="different">Will contain the different portions of <paramref name="baseAddress"/> and <paramref name="newAddress"/>. If <paramref name="calcCommonPostcode"/> is true (and <paramref name="serializer"/> is provided) then the postcode for this address will be <paramref name="newAddress"/>'s postcode with <paramref name="common"/>'s postcode removed.</param>
        /// <param name="commonFields">A bitmask containing which fields are contained in <paramref name="common"/>.</param>
        /// <param name="differentFields">A bitmask containing which fields are contained in <paramref name="different"/>.</param>
        /// <remarks>
        /// <para><paramref name="common"/>, <paramref name="different"/>, <paramref name="commonFields"/>, and <paramref name="differentFields"/> will be overwritten upon calling this method.</para>
        /// <para><paramref name="different"/> will always be the content of <paramref name="newAddress"/>; it cannot be used to discern which record changed. The record which changed is always <paramref name="newAddress"/>.</para>
        /// </remarks>
        public static void CompareAddresses(RawPafAddress baseAddress, RawPafAddress newAddress, IPostcodeSystem serializer, bool calcCommonPostcode,
            out RawPafAddress common, out RawPafAddress different, out AddressFields commonFields, out AddressFields differentFields)
        {
            // common starts as a copy of baseAddress and loses each differing field. different
            // starts empty and gains only the differing values from newAddress. The masks start at
            // All and None, and each difference moves one bit from one to the other.
            common = new RawPafAddress(baseAddress);
            different = new RawPafAddress();
            commonFields = AddressFields.All;
            differentFields = AddressFields.None;

            // The keys are numeric, so a difference leaves 0 in common.
            if (baseAddress.AddressKey != newAddress.AddressKey)
            {
                different.AddressKey = newAddress.AddressKey;
                differentFields |= AddressFields.AddressKey;
                common.AddressKey = 0;
                commonFields &= ~AddressFields.AddressKey;
            }
            if (baseAddress.OrganisationKey != newAddress.OrganisationKey)
            {
                different.OrganisationKey = newAddress.OrganisationKey;
                differentFields |= AddressFields.OrgKey;
                common.OrganisationKey = 0;
                commonFields &= ~AddressFields.OrgKey;
            }
            // String fields treat null and "" as equal. Otherwise they compare ordinally and
            // case-sensitively, so "Leeds" and "LEEDS" count as different.
            if ((baseAddress.PostcodeType ?? "") != (newAddress.PostcodeType ?? ""))
            {
                different.PostcodeType = newAddress.PostcodeType;
                differentFields |= AddressFields.PostcodeType;
                common.PostcodeType = "";
                commonFields &= ~AddressFields.PostcodeType;
            }
            if ((baseAddress.Postcode ?? "") != (newAddress.Postcode ?? ""))
            {
                // different always receives newAddress's whole postcode, even when a common part
                // is computed below.
                different.Postcode = newAddress.Postcode;
                differentFields |= AddressFields.Postcode;

                // A partial common postcode is computed only when both postcodes are non-empty,
                // calcCommonPostcode is true and a serializer is given. Otherwise common gets "".
                if (string.IsNullOrEmpty(baseAddress.Postcode) || string.IsNullOrEmpty(newAddress.Postcode) ||
                    !calcCommonPostcode || serializer == null)
                {
                    common.Postcode = "";
                }
                else
                {
                    common.Postcode = serializer.GetCommonSubPostcode(baseAddress.Postcode, newAddress.Postcode);
                }

                // The Postcode bit is cleared from commonFields even when common keeps a computed
                // partial postcode.
                commonFields &= ~AddressFields.Postcode;
            }
            if ((baseAddress.Organisation ?? "") != (newAddress.Organisation ?? ""))
            {
                different.Organisation = newAddress.Organisation;
                differentFields |= AddressFields.Organisation;
                common.Organisation = "";
                commonFields &= ~AddressFields.Organisation;
            }
            if ((baseAddress.Department ?? "") != (newAddress.Department ?? ""))
            {
                different.Department = newAddress.Department;
                differentFields |= AddressFields.Department;
                common.Department = "";
                commonFields &= ~AddressFields.Department;
            }
            // BuildingNumber is numeric in this overload, so a difference leaves 0 in common.
            if (baseAddress.BuildingNumber != newAddress.BuildingNumber)
            {
                different.BuildingNumber = newAddress.BuildingNumber;
                differentFields |= AddressFields.BuildingNumber;
                common.BuildingNumber = 0;
                commonFields &= ~AddressFields.BuildingNumber;
            }
            if ((baseAddress.SubBuildingName ?? "") != (newAddress.SubBuildingName ?? ""))
            {
                different.SubBuildingName = newAddress.SubBuildingName;
                differentFields |= AddressFields.SubBuildingName;
                common.SubBuildingName = "";
                commonFields &= ~AddressFields.SubBuildingName;
            }
            if ((baseAddress.BuildingName ?? "") != (newAddress.BuildingName ?? ""))
            {
                different.BuildingName = newAddress.BuildingName;
                differentFields |= AddressFields.BuildingName;
                common.BuildingName = "";
                commonFields &= ~AddressFields.BuildingName;
            }
            if ((baseAddress.DependentThoroughfareName ?? "") !=
                (newAddress.DependentThoroughfareName ?? ""))
            {
                different.DependentThoroughfareName = newAddress.DependentThoroughfareName;
                differentFields |= AddressFields.DepThorofareName;
                common.DependentThoroughfareName = "";
                commonFields &= ~AddressFields.DepThorofareName;
            }
            // Only the descriptor fields are trimmed before comparing, so padding does not count
            // as a difference. different still receives the untrimmed value.
            if ((baseAddress.DependentThoroughfareDesc ?? "").Trim() !=
                (newAddress.DependentThoroughfareDesc ?? "").Trim())
            {
                different.DependentThoroughfareDesc = newAddress.DependentThoroughfareDesc;
                differentFields |= AddressFields.DepThorofareDesc;
                common.DependentThoroughfareDesc = "";
                commonFields &= ~AddressFields.DepThorofareDesc;
            }
            if ((baseAddress.ThoroughfareName ?? "") != (newAddress.ThoroughfareName ?? ""))
            {
                different.ThoroughfareName = newAddress.ThoroughfareName;
                differentFields |= AddressFields.ThorofareName;
                common.ThoroughfareName = "";
                commonFields &= ~AddressFields.ThorofareName;
            }
            if ((baseAddress.ThoroughfareDesc ?? "").Trim() != (newAddress.ThoroughfareDesc ?? "").Trim())
            {
                different.ThoroughfareDesc = newAddress.ThoroughfareDesc;
                differentFields |= AddressFields.ThorofareDesc;
                common.ThoroughfareDesc = "";
                commonFields &= ~AddressFields.ThorofareDesc;
            }
            if ((baseAddress.DoubleDependantLocality ?? "") != (newAddress.DoubleDependantLocality ?? ""))
            {
                different.DoubleDependantLocality = newAddress.DoubleDependantLocality;
                differentFields |= AddressFields.DblDepLocality;
                common.DoubleDependantLocality = "";
                commonFields &= ~AddressFields.DblDepLocality;
            }
            if ((baseAddress.DependantLocality ?? "") != (newAddress.DependantLocality ?? ""))
            {
                different.DependantLocality = newAddress.DependantLocality;
                differentFields |= AddressFields.DepLocality;
                common.DependantLocality = "";
                commonFields &= ~AddressFields.DepLocality;
            }
            if ((baseAddress.Locality ?? "") != (newAddress.Locality ?? ""))
            {
                different.Locality = newAddress.Locality;
                differentFields |= AddressFields.Locality;
                common.Locality = "";
                commonFields &= ~AddressFields.Locality;
            }
            if ((baseAddress.Dps ?? "") != (newAddress.Dps ?? ""))
            {
                different.Dps = newAddress.Dps;
                differentFields |= AddressFields.DPS;
                common.Dps = "";
                commonFields &= ~AddressFields.DPS;
            }
            if ((baseAddress.PoBox ?? "") != (newAddress.PoBox ?? ""))
            {
                different.PoBox = newAddress.PoBox;
                differentFields |= AddressFields.POBox;
                common.PoBox = "";
                commonFields &= ~AddressFields.POBox;
            }
            if ((baseAddress.PostalCounty ?? "") != (newAddress.PostalCounty ?? ""))
            {
                different.PostalCounty = newAddress.PostalCounty;
                differentFields |= AddressFields.PostalCounty;
                common.PostalCounty = "";
                commonFields &= ~AddressFields.PostalCounty;
            }
            if ((baseAddress.TraditionalCounty ?? "") != (newAddress.TraditionalCounty ?? ""))
            {
                different.TraditionalCounty = newAddress.TraditionalCounty;
                differentFields |= AddressFields.TraditionalCounty;
                common.TraditionalCounty = "";
                commonFields &= ~AddressFields.TraditionalCounty;
            }
            if ((baseAddress.AdministrativeCounty ?? "") != (newAddress.AdministrativeCounty ?? ""))
            {
                different.AdministrativeCounty = newAddress.AdministrativeCounty;
                differentFields |= AddressFields.AdminCounty;
                common.AdministrativeCounty = "";
                commonFields &= ~AddressFields.AdminCounty;
            }
            // A null Point is compared as new Point() rather than being skipped.
            if (!(baseAddress.Point ?? new Point()).Equals(newAddress.Point ?? new Point()))
            {
                different.Point = newAddress.Point;
                differentFields |= AddressFields.Point;
                // common gets null here, not an empty Point.
                common.Point = null;
                commonFields &= ~AddressFields.Point;
            }
        }

        /// <summary>
        /// Compares two <see cref="IPafAddress"/> instances.
        /// </summary>
        /// <param name="baseAddress">The first address; this is the address that <paramref name="common"/> and <paramref name="different"/> will inherit their best data from.</param>
        /// <param name="newAddress">The second address.</param>
        /// <param name="serializer">If provided, will be used to calculate the best match on a common portion of the postcode. See remarks.</param>
        /// <param name="calcCommonPostcode">Whether or not the common postcode will be calculated using <paramref name="serializer"/>. Note that <paramref name="serializer"/> must be provided for this to work. If <paramref name="serializer"/> is not provided then this parameter will be ignored.</param>
        /// <param name="common">Will contain the common portions of <paramref name="baseAddress"/> and <paramref name="newAddress"/>. Any postcode used in <paramref name="common"/> will be the most accurate postcode between <paramref name="baseAddress"/>, <paramref name="newAddress"/>, and possibly the calculated common postcode, without saying something inaccurate.</param>
        /// <param name="different">Will contain the different portions of <paramref name="baseAddress"/> and <paramref name="newAddress"/>. If <paramref name="calcCommonPostcode"/> is true (and <paramref name="serializer"/> is provided) then the postcode for this address will be <paramref name="newAddress"/>'s postcode with <paramref name="common"/>'s postcode removed.</param>
        /// <param name="commonFields">A bitmask containing which fields are contained in <paramref name="common"/>.</param>
        /// <param name="differentFields">A bitmask containing which fields are contained in <paramref name="different"/>.</param>
        /// <remarks>
        /// <para><paramref name="common"/>, <paramref name="different"/>, <paramref name="commonFields"/>, and <paramref name="differentFields"/> will be overwritten upon calling this method.</para>
        /// <para><paramref name="different"/> will always be the content of <paramref name="newAddress"/>; it cannot be used to discern which record changed. The record which changed is always <paramref name="newAddress"/>.</para>
        /// </remarks>
        public static void CompareAddresses(IPafAddress baseAddress, IPafAddress newAddress, IPostcodeSystem serializer, bool calcCommonPostcode,
    out IPafAddress common, out IPafAddress different, out AddressFields commonFields, out AddressFields differentFields)
        {
            // This overload compares fewer fields than the RawPafAddress one. Bits for fields it
            // never compares stay set in commonFields and unset in differentFields.
            common = new PafAddress(baseAddress);
            different = new PafAddress();
            commonFields = AddressFields.All;
            differentFields = AddressFields.None;


            if ((baseAddress.Postcode ?? "") != (newAddress.Postcode ?? ""))
            {
                different.Postcode = newAddress.Postcode;
                differentFields |= AddressFields.Postcode;

                if (string.IsNullOrEmpty(baseAddress.Postcode) || string.IsNullOrEmpty(newAddress.Postcode) ||
                    !calcCommonPostcode || serializer == null)
                {
                    common.Postcode = "";
                }
                else
                {
                    common.Postcode = serializer.GetCommonSubPostcode(baseAddress.Postcode, newAddress.Postcode);
                }

                commonFields &= ~AddressFields.Postcode;
            }
            if ((baseAddress.Organisation ?? "") != (newAddress.Organisation ?? ""))
            {
                different.Organisation = newAddress.Organisation;
                differentFields |= AddressFields.Organisation;
                common.Organisation = "";
                commonFields &= ~AddressFields.Organisation;
            }
            if ((baseAddress.Department ?? "") != (newAddress.Department ?? ""))
            {
                different.Department = newAddress.Department;
                differentFields |= AddressFields.Department;
                common.Department = "";
                commonFields &= ~AddressFields.Department;
            }
            // BuildingNo is compared as text, so "1" and "01" count as different. The difference
            // is reported under the BuildingNumber bit.
            if ((baseAddress.BuildingNo ?? "") != (newAddress.BuildingNo ?? ""))
            {
                different.BuildingNo = newAddress.BuildingNo;
                differentFields |= AddressFields.BuildingNumber;
                common.BuildingNo = "";
                commonFields &= ~AddressFields.BuildingNumber;
            }
            if ((baseAddress.SubBuildingName ?? "") != (newAddress.SubBuildingName ?? ""))
            {
                different.SubBuildingName = newAddress.SubBuildingName;
                differentFields |= AddressFields.SubBuildingName;
                common.SubBuildingName = "";
                commonFields &= ~AddressFields.SubBuildingName;
            }
            if ((baseAddress.BuildingName ?? "") != (newAddress.BuildingName ?? ""))
            {
                different.BuildingName = newAddress.BuildingName;
                differentFields |= AddressFields.BuildingName;
                common.BuildingName = "";
                commonFields &= ~AddressFields.BuildingName;
            }
            // DependantThorofare reports under DepThorofareName, and Thorofare under
            // ThorofareName.
            if ((baseAddress.DependantThorofare ?? "") !=
                (newAddress.DependantThorofare ?? ""))
            {
                different.DependantThorofare = newAddress.DependantThorofare;
                differentFields |= AddressFields.DepThorofareName;
                common.DependantThorofare = "";
                commonFields &= ~AddressFields.DepThorofareName;
            }
            if ((baseAddress.Thorofare ?? "") != (newAddress.Thorofare ?? ""))
            {
                different.Thorofare = newAddress.Thorofare;
                differentFields |= AddressFields.ThorofareName;
                common.Thorofare = "";
                commonFields &= ~AddressFields.ThorofareName;
            }
            if ((baseAddress.DoubleDependantLocality ?? "") != (newAddress.DoubleDependantLocality ?? ""))
            {
                different.DoubleDependantLocality = newAddress.DoubleDependantLocality;
                differentFields |= AddressFields.DblDepLocality;
                common.DoubleDependantLocality = "";
                commonFields &= ~AddressFields.DblDepLocality;
            }
            if ((baseAddress.DependantLocality ?? "") != (newAddress.DependantLocality ?? ""))
            {
                different.DependantLocality = newAddress.DependantLocality;
                differentFields |= AddressFields.DepLocality;
                common.DependantLocality = "";
                commonFields &= ~AddressFields.DepLocality;
            }
            if ((baseAddress.Locality ?? "") != (newAddress.Locality ?? ""))
            {
                different.Locality = newAddress.Locality;
                differentFields |= AddressFields.Locality;
                common.Locality = "";
                commonFields &= ~AddressFields.Locality;
            }
            if ((baseAddress.Dps ?? "") != (newAddress.Dps ?? ""))
            {
                different.Dps = newAddress.Dps;
                differentFields |= AddressFields.DPS;
                common.Dps = "";
                commonFields &= ~AddressFields.DPS;
            }
            if ((baseAddress.PoBox ?? "") != (newAddress.PoBox ?? ""))
            {
                different.PoBox = newAddress.PoBox;
                differentFields |= AddressFields.POBox;
                common.PoBox = "";
                commonFields &= ~AddressFields.POBox;
            }
            // County reports under the PostalCounty bit.
            if ((baseAddress.County ?? "") != (newAddress.County ?? ""))
            {
                different.County = newAddress.County;
                differentFields |= AddressFields.PostalCounty;
                common.County = "";
                commonFields &= ~AddressFields.PostalCounty;
            }
        }
    }
}
