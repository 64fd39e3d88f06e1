/*
 * Builds a dictionary of Irish address elements and, through Format, a flat list of lines taken
 * from it in a fixed order. FormatAddressLines picks the elements to include from the address's
 * formatting flags. It carries a building number forward as a prefix, and a sub-building name too
 * unless that is flagged for its own line, and joins the prefix onto the next element added.
 * County and Eircode text are normalised as they are added. EircodeDefaultFormatter reuses the
 * dictionary through the public static method.
 */
using System;
using System.Collections.Generic;
using Vellavia.Address.Core.Model;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Formatting
{
    [Description("IE-PAFStandardFormatter")]
    [ComVisible(true)]
    public class EircodeStandardFormatter : IAddressFormatter
    {
        /// <summary>
        /// Passes false for fixBuilding, so sub-building and building stay under separate keys;
        /// here the department line comes before the organisation, unlike DefaultFormatter's
        /// dynamic order.
        /// </summary>
        public string[] Format(IPafAddress address)
        {
            List<String> lines = new List<String>();
            IDictionary<PAFAddressElements, String> linesByType = FormatAddressLines(address, false);
            AddLine(linesByType, lines, PAFAddressElements.DepartmentName);
            AddLine(linesByType, lines, PAFAddressElements.OrganisationName);
            AddLine(linesByType, lines, PAFAddressElements.POBox);
            AddLine(linesByType, lines, PAFAddressElements.SubBuildingName);
            AddLine(linesByType, lines, PAFAddressElements.BuildingName);
            AddLine(linesByType, lines, PAFAddressElements.DependentThoroughfare);
            AddLine(linesByType, lines, PAFAddressElements.Thoroughfare);
            AddLine(linesByType, lines, PAFAddressElements.DblDepLocality);
            AddLine(linesByType, lines, PAFAddressElements.DepLocality);
            AddLine(linesByType, lines, PAFAddressElements.Town);
            AddLine(linesByType, lines, PAFAddressElements.County);
            AddLine(linesByType, lines, PAFAddressElements.Postcode);
            return lines.ToArray();
        }

        [Browsable(false)]
        public Int32 MaxOutputLines => 11;

        /// <summary>
        /// Creates a mapping of the address lines which would be output from <see cref="Format"/>, with the elements which reside on them
        /// </summary>
        /// <param name="address">The address to lay out</param>
        /// <returns>A dictionary of the address lines, indexed by the combination of elements which make them up</returns>
        public static IDictionary<PAFAddressElements, String> FormatAddressLines(IPafAddress address, Boolean fixBuilding)
        {
            // An address that is not an EircodeAddress gets every flag bit except
            // SubBuildingNameFullAddressLine, so all elements are considered and a sub-building
            // name becomes a prefix.
            EircodeFormatting formattingFlags = ~EircodeFormatting.SubBuildingNameFullAddressLine;
            EircodeAddress eircodeAddress = address as EircodeAddress;
            if(eircodeAddress != null)
            {
                formattingFlags = eircodeAddress.FormattingFlags;
            }
            IDictionary<PAFAddressElements, String> lines = new Dictionary<PAFAddressElements, String>();
            // This holds text waiting to be put in front of the next element added; AddLine joins
            // it with a space and clears it. For example, sub-building "Apt 4" with building name
            // "Rose House" gives BuildingName "Apt 4 Rose House"; a building number "12" then
            // prefixes the thoroughfare, giving "12 Main Street".
            String linePrefix = String.Empty;
            if (formattingFlags.HasFlag(EircodeFormatting.DepartmentRequired) && !String.IsNullOrEmpty(address.Department))
            {
                AddLine(lines, PAFAddressElements.DepartmentName, address.Department, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.OrganisationNameRequired) && !String.IsNullOrEmpty(address.Organisation))
            {
                AddLine(lines, PAFAddressElements.OrganisationName, address.Organisation, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.SubBuildingNameRequired) && !String.IsNullOrEmpty(address.SubBuildingName))
            {
                if (formattingFlags.HasFlag(EircodeFormatting.SubBuildingNameFullAddressLine))
                {
                    AddLine(lines, PAFAddressElements.SubBuildingName, address.SubBuildingName, ref linePrefix);
                }
                else
                {
                    // Nothing is pending at this point, so this starts the prefix.
                    linePrefix = address.SubBuildingName;
                }
            }
            if (formattingFlags.HasFlag(EircodeFormatting.BuildingNameRequired) && !String.IsNullOrEmpty(address.BuildingName))
            {
                AddLine(lines, PAFAddressElements.BuildingName, address.BuildingName, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.BuildingNumberRequired) && !String.IsNullOrEmpty(address.BuildingNo))
            {
                // The number goes after a sub-building name that no building name consumed, so
                // "Apt 4" and "12" give "Apt 4 12".
                linePrefix = String.IsNullOrEmpty(linePrefix) ? address.BuildingNo : linePrefix + " " + address.BuildingNo;
            }
            // Combines the sub-building line, the building line and any pending number into
            // BuildingName with ", ", skipping null or empty parts: "Flat 2", "Rose House" and
            // "12" give "Flat 2, Rose House, 12". The key is set to an empty string when all parts
            // are empty, and clearing the prefix keeps the number off the thoroughfare.
            if (fixBuilding)
            {
                lines.TryGetValue(PAFAddressElements.SubBuildingName, out String subBuilding);
                lines.TryGetValue(PAFAddressElements.BuildingName, out String building);
                lines[PAFAddressElements.BuildingName] = String.Join(", ", Array.FindAll(new[] { subBuilding, building, linePrefix }, line => !String.IsNullOrEmpty(line)));
                lines.Remove(PAFAddressElements.SubBuildingName);
                linePrefix = null;
            }
            // The dependent thoroughfare is included when either of the two flags is set.
            if (formattingFlags.HasFlag(EircodeFormatting.BuildingGroupRequired) || formattingFlags.HasFlag(EircodeFormatting.SecondaryThoroughfareRequired))
            {
                if (!String.IsNullOrEmpty(address.DependantThorofare))
                {
                    AddLine(lines, PAFAddressElements.DependentThoroughfare, address.DependantThorofare, ref linePrefix);
                }
            }
            if (formattingFlags.HasFlag(EircodeFormatting.PrimaryThoroughfareRequired) && !String.IsNullOrEmpty(address.Thorofare))
            {
                AddLine(lines, PAFAddressElements.Thoroughfare, address.Thorofare, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.SecondaryLocalityRequired) && !String.IsNullOrEmpty(address.DoubleDependantLocality))
            {
                AddLine(lines, PAFAddressElements.DblDepLocality, address.DoubleDependantLocality, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.PrimaryLocalityRequired) && !String.IsNullOrEmpty(address.DependantLocality))
            {
                AddLine(lines, PAFAddressElements.DepLocality, address.DependantLocality, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.PostTownRequired) && !String.IsNullOrEmpty(address.Locality))
            {
                AddLine(lines, PAFAddressElements.Town, address.Locality, ref linePrefix);
            }
            if (formattingFlags.HasFlag(EircodeFormatting.CountyRequired) && !String.IsNullOrEmpty(address.County))
            {
                AddLine(lines, PAFAddressElements.County, FormatCounty(address.County), ref linePrefix);
            }

            // The postcode is not gated by any flag; it is added whenever present.
            if (!String.IsNullOrEmpty(address.Postcode))
            {
                AddLine(lines, PAFAddressElements.Postcode, FormatEircode(address.Postcode), ref linePrefix);
            }
            
            return lines;
        }

        /// <summary>
        /// Strips any existing 'County ' prefix, and adds a standard 'CO. ' prefix.
        /// </summary>
        private static string FormatCounty(string county)
        {
            // "COUNTY CORK" loses its 7-character "COUNTY " prefix and becomes "CO. CORK"; plain
            // "CORK" also becomes "CO. CORK".
            if (county.StartsWith("CO. "))
            {
                return county;
            }
            if (county.StartsWith("COUNTY "))
            {
                return "CO. " + county.Substring(7);
            }
            return "CO. " + county;
        }

        /// <summary>
        /// Standard formats the Postcode. For example 'D02 AF30'
        /// </summary>
        private static string FormatEircode(string eircode)
        {
            // Invalid input is returned as given; valid input has its spaces removed and is
            // uppercased, and a 7-character result gets a space after its third character, so
            // "D02AF30" becomes "D02 AF30".
            if (!EircodeSystem.Instance.IsValid(eircode))
            {
                return eircode;
            }
            eircode = eircode.Replace(" ", "").ToUpper();
            if (eircode.Length == 7)
            {
                eircode = eircode.Insert(3, " ");
            }
            return eircode;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each element can pass through here only once
        /// per dictionary.
        /// </summary>
        private static void AddLine(IDictionary<PAFAddressElements, String> lines, PAFAddressElements element, String line, ref string linePrefix)
        {
            if (!String.IsNullOrEmpty(linePrefix))
            {
                line = linePrefix + " " + line;
                linePrefix = null;
            }
            lines.Add(element, line);
        }

        /// <summary>
        /// Appends only the elements that are present, so an absent element leaves no blank line.
        /// </summary>
        private static void AddLine(IDictionary<PAFAddressElements, string> linesByType, IList<string> lines, PAFAddressElements element)
        {
            String addressLine;
            if (linesByType.TryGetValue(element, out addressLine))
            {
                lines.Add(addressLine);
            }
        }
    }
}
