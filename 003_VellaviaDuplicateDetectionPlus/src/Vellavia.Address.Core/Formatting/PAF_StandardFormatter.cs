/*
 * Lays out a PAF address as display lines, deciding where building numbers and building names go.
 * FormatAddressLines reads the fields in a fixed order and fills a dictionary keyed by element. A
 * parked text, remainingBuildingLine, is carried between steps, and the private AddLine puts it in
 * front of the next line it adds. Format calls FormatAddressLines without merging building lines,
 * then reads the entries back in print order and skips any that are absent. The building-name
 * tests decide whether a name, or its last word, gets parked instead of getting its own line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core.Formatting
{
    /// <summary>
    /// Provides formatting of address data as per the PAF Address Format 2017.
    /// </summary>
    [Description("PAFStandardFormatter"), ComVisible(true)]
    public class PAFStandardFormatter : IAddressFormatter
    {
        /// <summary>
        /// Whole building names after which the building number stays on the same line instead of
        /// being parked; KeepBuildingNumberWithName compares the name upper-cased, so "Flat" with
        /// number "3" gives "Flat 3".
        /// </summary>
        private static readonly HashSet<string> WordsToKeepWithBuilding = new HashSet<string>
        {
            "ARCH", "BLOCK", "BUILDING", "FLAT", "SUITE", "UNIT", "UNITS", "ZONE"
        };

        public string[] Format(IPafAddress address)
        {
            var result = new List<string>();
            var addressByType = FormatAddressLines(address,false);

           // These calls set the print order; each call adds at most one line and adds nothing
           // when its element has no entry.
           AddLine(addressByType, result, PAFAddressElements.OrganisationName);
            AddLine(addressByType, result, PAFAddressElements.DepartmentName);
            AddLine(addressByType, result, PAFAddressElements.POBox);
            AddLine(addressByType, result, PAFAddressElements.SubBuildingName);
            AddLine(addressByType, result, PAFAddressElements.BuildingName);
            AddLine(addressByType, result, PAFAddressElements.DependentThoroughfare);
            AddLine(addressByType, result, PAFAddressElements.Thoroughfare);
            AddLine(addressByType, result, PAFAddressElements.DblDepLocality);
            AddLine(addressByType, result, PAFAddressElements.DepLocality);
            AddLine(addressByType, result, PAFAddressElements.Town);
            AddLine(addressByType, result, PAFAddressElements.Postcode);

            return result.ToArray();
        }

        /// <summary>
        /// Each element gets at most one entry, because the private AddLine uses Dictionary.Add,
        /// which throws on a repeated key. With fixBuilding true, the sub-building line, the
        /// building line and any parked text are merged into a single BuildingName entry.
        /// </summary>
        public static IDictionary<PAFAddressElements, string> FormatAddressLines(IPafAddress record,bool fixBuilding)
        {
            var lines = new Dictionary<PAFAddressElements, string>();
            // Text parked until the next AddLine call, which prefixes it and then clears it; for
            // example, number 10 parked before thoroughfare "HIGH STREET" gives "10 HIGH STREET".
            var remainingBuildingLine = "";
            var suffix = "";
            // Nothing is parked yet, so organisation, department and PO box never get a prefix.
            if (!string.IsNullOrEmpty(record.Organisation))
            {
                AddLine(lines, PAFAddressElements.OrganisationName, record.Organisation, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.Department))
            {
                AddLine(lines, PAFAddressElements.DepartmentName, record.Department, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.PoBox))
            {
                AddLine(lines, PAFAddressElements.POBox, record.PoBox, ref remainingBuildingLine, ref suffix);
            }

            // Each branch handles one mix of SubBuildingName, BuildingName and BuildingNo; a
            // number on its own is only parked.
            if (string.IsNullOrEmpty(record.SubBuildingName) && string.IsNullOrEmpty(record.BuildingName) && !string.IsNullOrEmpty(record.BuildingNo))
            {
                // Building no only
                remainingBuildingLine = record.BuildingNo;
            }
            else if (string.IsNullOrEmpty(record.SubBuildingName) && !string.IsNullOrEmpty(record.BuildingName) && string.IsNullOrEmpty(record.BuildingNo))
            {
                // BuildingName only
                if (IsFormat1BuildingName(record.BuildingName))
                {
                    // Format 1 - single token which ends in a digit or a single character which matches one of the following:
                    // An organised addition: A SERIES OF NAMBERS WITHIN A RANGE 001 - 9999 / A - Z/ ARCH / BASEMENT / BLOCK / BUILDING / FLAT / MAISONETTE / PENTHOUSE / SUITE / UNDERGROUND / UNIT / UPPER / ZONE  
                    remainingBuildingLine = record.BuildingName;
                }
                else
                {
                    // Format 2 – multiple word name + optional organised addition
                    // Text immediately preceding an organised addition is more interesting  so we will push it down the line to get it closer to the Thoroughfare.
                    // A series of Text ending in one of the following words: ARCH / BASEMENT / BLOCK / BUILDING / FLAT / MAISONETTE / PENTHOUSE / SUITE /  UNDERGROUND / UNIT / UPPER / ZONE

                    var parts = record.BuildingName.Split(' ');
                    // Format 2 applies when the last word is an integer from 1 to 9999, or is a
                    // format 1 word longer than one character; for example, "ROSE COURT 12" puts
                    // "ROSE COURT" on the building line and parks "12".
                    var isFormat2 = false;
                    if (parts.Length > 0)
                    {
                        // A last word such as 0 or 10000 parses but falls outside the range, so
                        // the whole name stays on one line.
                        if (int.TryParse(parts[parts.Length - 1], out int organisedAddition))
                        {
                            if (organisedAddition >= 1 && organisedAddition <= 9999) isFormat2 = true;
                        }
                        else if (IsFormat1BuildingName(parts[parts.Length - 1]) && parts[parts.Length - 1].Length > 1)
                        {
                            isFormat2 = true;
                        }

                    }

                    if (isFormat2)
                    {
                        var buildingName = parts[parts.Length - 1];
                        // Drops the last word by its length and trims the space left before it.
                        var remainingLine = record.BuildingName.Substring(0, record.BuildingName.Length - buildingName.Length).TrimEnd();
                        AddLine(lines, PAFAddressElements.BuildingName, remainingLine, ref remainingBuildingLine, ref suffix);
                        // Nothing was parked on this path, so this parks just the last word.
                        remainingBuildingLine = remainingBuildingLine + buildingName;
                    }
                    else
                    {
                        AddLine(lines, PAFAddressElements.BuildingName, record.BuildingName, ref remainingBuildingLine, ref suffix);
                    }
                }
            }
            else if (string.IsNullOrEmpty(record.SubBuildingName) && !string.IsNullOrEmpty(record.BuildingName) && !string.IsNullOrEmpty(record.BuildingNo))
            {
                // BuildingName + Building Number
                if (KeepBuildingNumberWithName(record))
                {
                    // For a keep-word name, the number joins the name; "UNIT" with "4" gives "UNIT
                    // 4", and nothing is parked.
                    AddLine(lines, PAFAddressElements.BuildingName, record.BuildingName + ' ' + record.BuildingNo, ref remainingBuildingLine, ref suffix);
                }
                else
                {
                    AddLine(lines, PAFAddressElements.BuildingName, record.BuildingName, ref remainingBuildingLine, ref suffix);
                    remainingBuildingLine = record.BuildingNo;
                }
            }
            else if (!string.IsNullOrEmpty(record.SubBuildingName) && string.IsNullOrEmpty(record.BuildingName) && !string.IsNullOrEmpty(record.BuildingNo))
            {
                // SubBuildingName + Building Number
                AddLine(lines, PAFAddressElements.SubBuildingName, record.SubBuildingName, ref remainingBuildingLine, ref suffix);
                remainingBuildingLine = record.BuildingNo;
            }
            else if (!string.IsNullOrEmpty(record.SubBuildingName) && !string.IsNullOrEmpty(record.BuildingName) && string.IsNullOrEmpty(record.BuildingNo))
            {
                // SubBuildingName + Building Name
                if (IsFormat1BuildingName(record.SubBuildingName))
                {
                    remainingBuildingLine = record.SubBuildingName;
                }
                else
                {
                    AddLine(lines, PAFAddressElements.SubBuildingName, record.SubBuildingName, ref remainingBuildingLine, ref suffix);
                }

                if (IsFormat1BuildingName(record.BuildingName))
                {
                    if (string.IsNullOrEmpty(remainingBuildingLine))
                    {
                        remainingBuildingLine = record.BuildingName;
                    }
                    else
                    {
                        remainingBuildingLine = remainingBuildingLine + ' ' + record.BuildingName;
                    }
                }
                else
                {
                    // If the sub-building was parked, AddLine puts it in front of the building
                    // name here; "2" and "ROSE HOUSE" give "2 ROSE HOUSE".
                    AddLine(lines, PAFAddressElements.BuildingName, record.BuildingName, ref remainingBuildingLine, ref suffix);
                }
            }
            else if (!string.IsNullOrEmpty(record.SubBuildingName) && !string.IsNullOrEmpty(record.BuildingName) && !string.IsNullOrEmpty(record.BuildingNo))
            {
                // SubBuildingName + Building Name + building number
                var keepBuilding = KeepBuildingNumberWithName(record);

                if (IsFormat1BuildingName(record.SubBuildingName))
                {
                    // A format 1 sub-building shares the building line and gets no SubBuildingName
                    // entry of its own.
                    AddLine(lines, PAFAddressElements.BuildingName, record.SubBuildingName + ' ' + record.BuildingName + (keepBuilding ? ' ' + record.BuildingNo : ""), ref remainingBuildingLine, ref suffix);
                }
                else
                {
                    AddLine(lines, PAFAddressElements.SubBuildingName, record.SubBuildingName, ref remainingBuildingLine, ref suffix);
                    AddLine(lines, PAFAddressElements.BuildingName, record.BuildingName + (keepBuilding ? ' ' + record.BuildingNo : ""), ref remainingBuildingLine, ref suffix);
                }

                if (!keepBuilding)
                {
                    // The number is parked only when the keep-word rule did not already append it
                    // to the building line.
                    remainingBuildingLine = record.BuildingNo;
                }
            }

            // Merging happens before the thoroughfares, so the parked text goes into the building
            // entry. Entries "GARDEN FLAT" and "ROSE HOUSE" with "12" parked give "GARDEN FLAT,
            // ROSE HOUSE, 12". Missing or empty parts are dropped, and if none remain the entry is
            // an empty string.
            if (fixBuilding)
            {
                lines.TryGetValue(PAFAddressElements.SubBuildingName, out string subb);
                lines.TryGetValue(PAFAddressElements.BuildingName, out string bldn);
                var toCombine = new[] { subb, bldn, remainingBuildingLine }.Where(line => !string.IsNullOrEmpty(line));
                lines[PAFAddressElements.BuildingName] = string.Join(", ", toCombine);
                // Removing the sub-building entry and clearing the parked text keep both from
                // showing up again below.
                lines.Remove(PAFAddressElements.SubBuildingName);
                remainingBuildingLine = null;
            }

            // Whichever thoroughfare is added first takes the parked text as its prefix.
            if (!string.IsNullOrEmpty(record.DependantThorofare))
            {
                AddLine(lines, PAFAddressElements.DependentThoroughfare, record.DependantThorofare, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.Thorofare))
            {
                AddLine(lines, PAFAddressElements.Thoroughfare, record.Thorofare, ref remainingBuildingLine, ref suffix);
            }

            // Text is still parked here only if no thoroughfare was added, because adding one
            // would have used it up; so Thoroughfare has no entry yet and Add cannot hit a
            // repeated key.
            if (!string.IsNullOrEmpty(remainingBuildingLine))
            {
                // When both Dps and DependantLocality are set, the text stays parked and goes in
                // front of the next locality line, the dependent locality at the latest. Otherwise
                // it becomes the Thoroughfare entry by itself.
                if (string.IsNullOrEmpty(record.Dps) || string.IsNullOrEmpty(record.DependantLocality))
                {
                    lines.Add(PAFAddressElements.Thoroughfare, remainingBuildingLine);
                    // If we moved the building line to the Thoroughfare we can avoid printing the building line by clearing it out
                    remainingBuildingLine = "";
                }
            }
            if (!string.IsNullOrEmpty(record.DoubleDependantLocality))
            {
                AddLine(lines, PAFAddressElements.DblDepLocality, record.DoubleDependantLocality, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.DependantLocality))
            {
                AddLine(lines, PAFAddressElements.DepLocality, record.DependantLocality, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.Locality))
            {
                AddLine(lines, PAFAddressElements.Town, record.Locality, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.County))
            {
                AddLine(lines, PAFAddressElements.County, record.County, ref remainingBuildingLine, ref suffix);
            }
            if (!string.IsNullOrEmpty(record.Postcode))
            {
                // A postcode that passes Postcode.IsValidWeak is converted to display form; any
                // other postcode is shown as stored.
                AddLine(lines, PAFAddressElements.Postcode, Postcode.IsValidWeak(record.Postcode) ? Postcode.ConvertPostcodeToDisplayFormat(record.Postcode, true) : record.Postcode, ref remainingBuildingLine, ref suffix);
            }

            return lines;
        }

        /// <summary>
        /// Both callers reach this only with a non-empty BuildingName, so ToUpperInvariant is
        /// called on a value; the whole name must match a keep word.
        /// </summary>
        private static bool KeepBuildingNumberWithName(IPafAddress record)
        {
            return !string.IsNullOrEmpty(record.BuildingNo) && WordsToKeepWithBuilding.Contains(record.BuildingName.ToUpperInvariant());
        }

        private static void AddLine(IDictionary<PAFAddressElements, string> lines, PAFAddressElements element, string line, ref string linePrefix, ref string lineSuffix)
        {
            // The parked text goes in front with one space and is then cleared, so at most one
            // line uses it.
            if (!string.IsNullOrEmpty(linePrefix))
            {
                line = linePrefix + ' ' + line;
                linePrefix = null;
            }
            if (!string.IsNullOrEmpty(lineSuffix))
            {
                line = line + ' ' + lineSuffix;
                lineSuffix = null;
            }

            lines.Add(element, line);
        }

        /// <summary>
        /// Maximum number of lines this formatter will output. DependentLocality comes before Locality in output, so has a lower line number.
        /// </summary>
        [Browsable(false)]
        public int MaxOutputLines => 11;

        /// <summary>
        /// Plain unsigned numbers such as "12" or "0012" count as format 1 before the RawPafAddress
        /// rule is tried.
        /// </summary>
        private static bool IsFormat1BuildingName(string name)
        {
            if (uint.TryParse(name, out    uint organisedAddition))
            {
                return true;
            }

            return RawPafAddress.IsFormat1BuildingName(name);
        }
        /// <summary>
        /// Copies one element into the output only when it has an entry, so a missing element
        /// leaves no blank line.
        /// </summary>
        private static void AddLine(IDictionary<PAFAddressElements, string> linesByType, IList<string> lines, PAFAddressElements element)
        {
            if (linesByType.TryGetValue(element, out string line))
            {
                lines.Add(line);
            }
        }
    }
}
