/*
 * Lays out a postal address as an array of strings that fits within a line budget and a maximum
 * line width. Format takes a dictionary of element text from GetAddressLines. It can fill in a
 * county and recase the elements, then lays out the elements that are not pinned as dynamic lines.
 * While there are too many lines, it merges related elements, drops optional ones, and as a last
 * resort joins adjacent lines. Building, town, county and postcode can be pinned to fixed
 * positions, and a missing pinned element becomes a blank line. A partOrder list, kept
 * index-aligned with the lines, records which elements make up each line so that a later pass can
 * abbreviate them, and lines that are still too wide are truncated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Common;

namespace Vellavia.Address.Core.Formatting
{
    [Description("DefaultFormatter")]
    [ComVisible(true)]
    public class DefaultFormatter : IAddressFormatter
    {
        /// <summary>
        /// Format moves up one step per pass: None only lays out, Abbreviate shortens elements that
        /// sat on over-long lines in the previous pass, and Clip truncates lines that still exceed
        /// MaxLineLength.
        /// </summary>
        private enum AbbreviationMode
        {
            None,
            Abbreviate,
            Clip
        }

        public DefaultFormatter()
        {
            MaxLines = 6;
            MaxLineLength = 255;
            FixTownCounty = true;
            FixPostcode = true;
            UnwantedPunctuation = "";
        }

        [DefaultValue(6)]
        [Description("The number of lines (excluding postcode) that the address should be formatted over")]
        public virtual int MaxLines { get; set; }

        [DefaultValue(255)]
        [Description("The maximum number of characters in any single line")]
        public virtual int MaxLineLength { get; set; }

        [DefaultValue(true)]
        [Description("Should the town and county always be placed in the last two lines")]
        public virtual Boolean FixTownCounty { get; set; }

        [DefaultValue(true)]
        [Description("Should the postcode always be placed in the last line")]
        public virtual Boolean FixPostcode { get; set; }

        [DefaultValue(true)]
        [Description("Should the casing be standardised (i.e. proper case for all elements except the town in upper case)")]
        [Obsolete("Use the Casing property instead")]
        public virtual Boolean NormalizeCase
        {
            // Format uses this as the gate for all recasing, so setting Casing to Invariant also
            // leaves the town uncased, whatever TownCasing says.
            get { return Casing != AddressElementCase.Invariant; }
            set { Casing = value ? AddressElementCase.CountryDefault : AddressElementCase.Invariant; }
        }

        [DefaultValue(AddressElementCase.CountryDefault)]
        [Description("The case that all the address elements except the town should be converted to")]
        public virtual AddressElementCase Casing { get; set; }

        [DefaultValue(false)]
        [Description("Should the casing of the town be standardised")]
        [Obsolete("Use the TownCasing property instead")]
        public virtual Boolean NormalizeTownCase
        {
            get { return TownCasing == AddressElementCase.Proper; }
            set { TownCasing = value ? AddressElementCase.Proper : AddressElementCase.CountryDefault; }
        }

        [DefaultValue(AddressElementCase.CountryDefault)]
        [Description("The case that the town should be converted to")]
        public virtual AddressElementCase TownCasing { get; set; }

        [DefaultValue(false)]
        [Description("Should the county, if any, be excluded from the formatted address")]
        public virtual Boolean ExcludeCounty { get; set; }

        [DefaultValue(false)]
        [Description("Should any available county be used to populate the formatted address, and not just the postal county")]
        public virtual Boolean UseAnyAvailableCounty { get; set; }

        [DefaultValue("")]
        [Description("Punctuation characters to be removed from the formatted address")]
        public virtual String UnwantedPunctuation { get; set; }

        [DefaultValue(false)]
        [Description("Should the building name/number always be placed in the first line")]
        public virtual Boolean FixBuilding { get; set; }

        public virtual String[] Format(IPafAddress address)
        {
            // These survive across passes, while the dictionary is rebuilt from the address on
            // each pass; the Abbreviate pass reads the previous pass's lines and partOrder to find
            // which elements overflowed.
            AbbreviationMode mode = AbbreviationMode.None;
            List<string> lines = null;
            List<List<PAFAddressElements>> partOrder = null;
            while (true)
            {
                IDictionary<PAFAddressElements, string> addressLines = GetAddressLines(address);
                if (UseAnyAvailableCounty)
                {
                    // Applies only to addresses that expose alternative counties: a county already
                    // in the dictionary wins, otherwise the traditional county is used, then the
                    // administrative one.
                    IMultipleCountiesPafAddress multipleCountiesPafAddress = address as IMultipleCountiesPafAddress;
                    if (multipleCountiesPafAddress != null)
                    {
                        string anyCounty;
                        addressLines.TryGetValue(PAFAddressElements.County, out anyCounty);
                        if (String.IsNullOrEmpty(anyCounty))
                        {
                            anyCounty = multipleCountiesPafAddress.TraditionalCounty;
                            if (String.IsNullOrEmpty(anyCounty))
                            {
                                anyCounty = multipleCountiesPafAddress.AdministrativeCounty;
                            }
                            addressLines[PAFAddressElements.County] = anyCounty;
                        }
                    }
                }
                // Abbreviation edits the fresh dictionary before recasing, so the recasing below
                // also applies to the abbreviated text.
                if (mode == AbbreviationMode.Abbreviate)
                {
                    AbbreviateLines(lines, partOrder, addressLines);
                }
                if (NormalizeCase)
                {
                    // Every element except the postcode is recased by its GetCasing result; a PO
                    // box only has "PO BOX" rewritten, and the organisation name is passed to
                    // ToProper as a name.
                    foreach (PAFAddressElements element in Enum.GetValues(typeof(PAFAddressElements)))
                    {
                        if (GetCasing(element) != AddressElementCase.Invariant)
                        {
                            string addressLine;
                            if (element != PAFAddressElements.Postcode && addressLines.TryGetValue(element, out addressLine))
                            {
                                if (element == PAFAddressElements.POBox)
                                {
                                    addressLine = addressLine.Replace("PO BOX", "PO Box");
                                }
                                else
                                {
                                    addressLine = ApplyCasing(addressLine, GetCasing(element), element == PAFAddressElements.OrganisationName);
                                    addressLine = addressLine.CombineInitials();
                                }

                                addressLines[element] = addressLine;
                            }
                        }
                    }
                }
                // This is the number of dynamic lines: MaxLines minus each pinned line that counts
                // inside it, plus one when the postcode is dynamic. With the defaults (MaxLines 6,
                // town and county pinned, postcode pinned, building not pinned) it is 6 - 2 = 4,
                // giving 4 dynamic lines, then town, county and postcode, for 7 lines in all.
                int totalLines = MaxLines;
                if (FixBuilding)
                {
                    totalLines--;
                }
                if (FixTownCounty)
                {
                    totalLines--;
                    if (!ExcludeCounty)
                    {
                        totalLines--;
                    }
                }
                if (!FixPostcode)
                {
                    totalLines++;
                }
                lines = BuildDynamicLines(addressLines, out partOrder);
                // Each round applies one merge or, failing that, one removal, and each success
                // deletes a dictionary key, so the loop must end.
                while (lines.Count > totalLines)
                {
                    if (!MergeLines(addressLines) && !RemoveLines(addressLines))
                    {
                        // ForceMergeLines edits the list and leaves the dictionary as it was, so
                        // the loop must stop here; another rebuild would undo the joins.
                        ForceMergeLines(lines, partOrder, totalLines);
                        break;
                    }
                    lines = BuildDynamicLines(addressLines, out partOrder);
                }
                // Padding to exactly totalLines makes the pinned lines that follow land at the
                // same positions for every address; partOrder gets empty entries to stay aligned.
                while (lines.Count < totalLines)
                {
                    lines.Add(String.Empty);
                    partOrder.Add(new List<PAFAddressElements>());
                }
                if (FixBuilding)
                {
                    // AddFixedLine appends exactly one entry, which is then moved to index 0 in
                    // both lists so they stay aligned.
                    int index = lines.Count;
                    AddFixedLine(lines, partOrder, addressLines, PAFAddressElements.BuildingName);
                    string building = lines[index];
                    List<PAFAddressElements> buildingOrder = partOrder[index];
                    lines.RemoveAt(index);
                    lines.Insert(0, building);
                    partOrder.RemoveAt(index);
                    partOrder.Insert(0, buildingOrder);
                }
                if (FixTownCounty)
                {
                    // These are appended after the padded dynamic lines, so town, county and
                    // postcode take the final positions in that order.
                    AddFixedLine(lines, partOrder, addressLines, PAFAddressElements.Town);
                    if (!ExcludeCounty)
                    {
                        AddFixedLine(lines, partOrder, addressLines, PAFAddressElements.County);
                    }
                }
                if (FixPostcode)
                {
                    AddFixedLine(lines, partOrder, addressLines, PAFAddressElements.Postcode);
                }
                if (!String.IsNullOrEmpty(UnwantedPunctuation))
                {
                    RemovePunctuation(lines);
                }
                // The loop ends on the first pass that fits; otherwise it tries again with
                // abbreviation, and on the third pass it truncates and stops, so there are at most
                // three passes. The punctuation removed above is already out of the text being
                // measured.
                if (LineLengthFits(lines))
                {
                    break;
                }
                if (mode == AbbreviationMode.Clip)
                {
                    ClipLines(lines);
                    break;
                }
                mode++;
            }
            return lines.ToArray();
        }

        protected virtual IDictionary<PAFAddressElements, string> GetAddressLines(IPafAddress address)
        {
            // Derived formatters override this to supply another dictionary. With FixBuilding set,
            // only the BuildingName key is laid out and SubBuildingName is never read, which is
            // why the flag is passed on.
            return PAFStandardFormatter.FormatAddressLines(address, FixBuilding);
        }

        private AddressElementCase GetCasing(PAFAddressElements element)
        {
            if (element != PAFAddressElements.Town)
            {
                return Casing;
            }
            // For the town, CountryDefault maps to Invariant, leaving the town as supplied; other
            // elements follow Casing.
            return TownCasing == AddressElementCase.CountryDefault ? AddressElementCase.Invariant : TownCasing;
        }

        /// <summary>
        /// Upper and Lower convert with the invariant culture; any other value, including Proper
        /// and CountryDefault, goes to ToProper.
        /// </summary>
        private static string ApplyCasing(string addressLine, AddressElementCase casing, bool name)
        {
            switch (casing)
            {
                case AddressElementCase.Upper:
                    return addressLine.ToUpperInvariant();
                case AddressElementCase.Lower:
                    return addressLine.ToLowerInvariant();
                default:
                    return addressLine.ToProper(name, CultureInfo.InvariantCulture);
            }
        }

        private void RemovePunctuation(List<string> lines)
        {
            for (int Loop = 0; Loop < lines.Count; Loop++)
            {
                lines[Loop] = lines[Loop].RemovePunctuation(UnwantedPunctuation.ToCharArray());
            }
        }

        /// <summary>
        /// For each over-long line, this abbreviates the elements listed for it in partOrder, in
        /// order, skipping the postcode and any element whose abbreviation is not shorter, until
        /// the excess is covered. For example, a 38-character line with MaxLineLength 30 needs 8: a
        /// saving of 5 leaves 3, and a further saving of 4 leaves -1, so it stops.
        /// </summary>
        private void AbbreviateLines(List<string> lines, List<List<PAFAddressElements>> partOrder, IDictionary<PAFAddressElements, string> addressLines)
        {
            for (int Loop = 0; Loop < lines.Count; Loop++)
            {
                int charactersToReduceBy = lines[Loop].Length - MaxLineLength;
                if (charactersToReduceBy > 0)
                {
                    foreach (PAFAddressElements element in partOrder[Loop])
                    {
                        string addressLine;
                        if (element != PAFAddressElements.Postcode && addressLines.TryGetValue(element, out addressLine))
                        {
                            string abbreviated = Normalize.Abbreviate(addressLine);
                            if (abbreviated.Length < addressLine.Length)
                            {
                                addressLines[element] = abbreviated;
                                charactersToReduceBy -= (addressLine.Length - abbreviated.Length);
                                if (charactersToReduceBy <= 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This reserves one line beyond MaxLines for the postcode; with the default settings
        /// Format returns exactly this many lines.
        /// </summary>
        [Browsable(false)]
        public int MaxOutputLines => MaxLines + 1;

        /// <summary>
        /// Lays out only the elements that are not pinned, in this order, one line for each element
        /// present, each with a one-element partOrder entry.
        /// </summary>
        private List<string> BuildDynamicLines(IDictionary<PAFAddressElements, string> addressLines, out List<List<PAFAddressElements>> partOrder)
        {
            List<string> lines = new List<string>();
            partOrder = new List<List<PAFAddressElements>>();
            AddLine(lines, partOrder, addressLines, PAFAddressElements.OrganisationName);
            AddLine(lines, partOrder, addressLines, PAFAddressElements.DepartmentName);
            AddLine(lines, partOrder, addressLines, PAFAddressElements.POBox);
            if (!FixBuilding)
            {
                AddLine(lines, partOrder, addressLines, PAFAddressElements.SubBuildingName);
                AddLine(lines, partOrder, addressLines, PAFAddressElements.BuildingName);
            }
            AddLine(lines, partOrder, addressLines, PAFAddressElements.DependentThoroughfare);
            AddLine(lines, partOrder, addressLines, PAFAddressElements.Thoroughfare);
            AddLine(lines, partOrder, addressLines, PAFAddressElements.DblDepLocality);
            AddLine(lines, partOrder, addressLines, PAFAddressElements.DepLocality);
            if (!FixTownCounty)
            {
                AddLine(lines, partOrder, addressLines, PAFAddressElements.Town);
                if (!ExcludeCounty)
                {
                    AddLine(lines, partOrder, addressLines, PAFAddressElements.County);
                }
            }
            if (!FixPostcode)
            {
                AddLine(lines, partOrder, addressLines, PAFAddressElements.Postcode);
            }
            return lines;
        }

        private static void AddLine(IList<string> lines, List<List<PAFAddressElements>> partOrder, IDictionary<PAFAddressElements, string> addressLines, PAFAddressElements element)
        {
            AddLineWorker(lines, partOrder, addressLines, false, element);
        }

        private static void AddFixedLine(IList<string> lines, List<List<PAFAddressElements>> partOrder, IDictionary<PAFAddressElements, string> addressLines, PAFAddressElements element)
        {
            AddLineWorker(lines, partOrder, addressLines, true, element);
        }

        /// <summary>
        /// A line is added only for a non-null value; for a pinned line, a missing element becomes
        /// an empty string with an empty partOrder entry, so positions never shift.
        /// </summary>
        private static void AddLineWorker(IList<string> lines, List<List<PAFAddressElements>> partOrder, IDictionary<PAFAddressElements, string> addressLines, Boolean fixedLine, PAFAddressElements element)
        {
            string temp;
            if (addressLines.TryGetValue(element, out temp) && temp != null)
            {
                lines.Add(temp);
                partOrder.Add(new List<PAFAddressElements>(new PAFAddressElements[] { element }));
            }
            else if (fixedLine)
            {
                lines.Add(String.Empty);
                partOrder.Add(new List<PAFAddressElements>());
            }
        }

        /// <summary>
        /// Tries one merge per call, in priority order: dependent thoroughfare into thoroughfare,
        /// double dependent locality into dependent locality, organisation with department, then
        /// building with either thoroughfare when the building is not pinned. For example, "Mill
        /// Lane" and "High Street" end up as Thoroughfare "Mill Lane, High Street".
        /// </summary>
        private bool MergeLines(IDictionary<PAFAddressElements, string> addressLines)
        {
            if (Merge(addressLines, PAFAddressElements.DependentThoroughfare, PAFAddressElements.Thoroughfare))
            {
                // Retain the dependent thoroughfare as the thoroughfare for re-merging later in the order
                addressLines[PAFAddressElements.Thoroughfare] = addressLines[PAFAddressElements.DependentThoroughfare];
                addressLines.Remove(PAFAddressElements.DependentThoroughfare);
                return true;
            }
            if (Merge(addressLines, PAFAddressElements.DblDepLocality, PAFAddressElements.DepLocality))
            {
                // Retain the double dependent locality as the dependent locality for re-merging later in the order
                addressLines[PAFAddressElements.DepLocality] = addressLines[PAFAddressElements.DblDepLocality];
                addressLines.Remove(PAFAddressElements.DblDepLocality);
                return true;
            }
            if (Merge(addressLines, PAFAddressElements.OrganisationName, PAFAddressElements.DepartmentName))
            {
                return true;
            }
            if (!FixBuilding && Merge(addressLines, PAFAddressElements.BuildingName, PAFAddressElements.DependentThoroughfare))
            {
                return true;
            }
            if (!FixBuilding && Merge(addressLines, PAFAddressElements.BuildingName, PAFAddressElements.Thoroughfare))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is the fallback when no merge applies. It drops the county only when the county is
        /// a dynamic line, otherwise the double dependent locality, and reports whether a key was
        /// removed.
        /// </summary>
        private bool RemoveLines(IDictionary<PAFAddressElements, string> addressLines)
        {
            if (!FixTownCounty && Remove(addressLines, PAFAddressElements.County))
            {
                return true;
            }
            if (Remove(addressLines, PAFAddressElements.DblDepLocality))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The merge succeeds only when both values are non-null; "first, second" is stored under
        /// line1 and line2's key is removed.
        /// </summary>
        private static bool Merge(IDictionary<PAFAddressElements, string> addressLines, PAFAddressElements line1, PAFAddressElements line2)
        {
            string temp;
            addressLines.TryGetValue(line1, out temp);
            string line1Value = temp;
            addressLines.TryGetValue(line2, out temp);
            if (line1Value == null || temp == null)
            {
                return false;
            }
            string combinedValue = line1Value + ", " + temp;
            addressLines[line1] = combinedValue;
            addressLines.Remove(line2);
            return true;
        }
        
        private static Boolean Remove(IDictionary<PAFAddressElements, string> addressLines, PAFAddressElements line)
        {
            if (addressLines.ContainsKey(line))
            {
                addressLines.Remove(line);
                return true;
            }
            return false;
        }

        private static void ForceMergeLines(IList<string> lines, List<List<PAFAddressElements>> partOrder, int max)
        {
            for (int index1 = lines.Count - max, index2 = lines.Count - 2; index2 >= 0 && index1 > 0 && lines.Count > max; index2 -= 2, index1--)
            {
                lines[index2] += ", " + lines[index2 + 1];
                partOrder[index2].AddRange(partOrder[index2 + 1]);
                lines.RemoveAt(index2 + 1);
                partOrder.RemoveAt(index2 + 1);
            }
            for (int Loop = 0; Loop < lines.Count - 1 && lines.Count > max; )
            {
                lines[Loop] += ", " + lines[Loop + 1];
                partOrder[Loop].AddRange(partOrder[Loop + 1]);
                lines.RemoveAt(Loop + 1);
                partOrder.RemoveAt(Loop + 1);
            }
        }

        private Boolean LineLengthFits(IList<string> lines)
        {
            foreach (string line in lines)
            {
                if (line.Length > MaxLineLength)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This is the last resort: each over-long line keeps only its first MaxLineLength
        /// characters.
        /// </summary>
        private void ClipLines(IList<string> lines)
        {
            for (int Loop = 0; Loop < lines.Count; Loop++)
            {
                string line = lines[Loop];
                if (line.Length > MaxLineLength)
                {
                    line = line.Substring(0, MaxLineLength);
                    lines[Loop] =line;
                }
            }
        }
    }
}
