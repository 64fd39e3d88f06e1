/*
 * Turns an address into country-specific text lines. The static constructor reads three embedded
 * tab-separated resources once: a table of per-country layouts, per-group casing rules and
 * per-country postcode regex rewrites. Format looks up the layout for Country and applies the
 * group's casing rules, then the postcode rewrite. It places each element at its layout line and
 * position. It then moves fixed elements to set lines, pads or merges lines to reach
 * MaxOutputLines and joins each line's parts with their prefixes and suffixes.
 * CaseAddressTransformer loads its own sorted list of thoroughfare type words, which it uses to
 * recase only the leading words of a thoroughfare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.IO;
using Vellavia.Utilities.Reflection;
using Vellavia.Utilities.Common;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Vellavia.Address.Core.Formatting
{
    /// <summary>
    /// The public settings are plain properties read afresh by each Format call, while the layout,
    /// casing and postcode tables are static and shared by every instance.
    /// </summary>
    [Description("InternationalAddressFormatter")]
    [System.Runtime.InteropServices.ComVisible(true)]

    public class InternationalAddressFormatter : IAddressFormatter
    {
        /// <summary>
        /// Matched against the ISO3166 column of the layout table; a code with no row makes Format
        /// throw NotSupportedException, and a null code makes the dictionary lookup throw, so
        /// callers can test with FormatExists first.
        /// </summary>
        [Description("The country to format the address for. Specify as ISO 2 character code, e.g. GB")]
        public string Country
        {
            get;
            set;
        }

        [Browsable(false)]
        public int MaxOutputLines
        {
            get
            {
                // The extra line is the postcode line that Format always appends, so MaxLines 5
                // gives 6 output lines.
                return this.MaxLines + 1;
            }
        }

        /// <summary>
        /// With 0, Format neither pads nor merges, because padding stops at one line and merging
        /// needs a positive line budget.
        /// </summary>
        [DefaultValue(0)]
        [Description("The number of lines (excluding postcode) that the address should be formatted over")]
        public int MaxLines
        {
            get;
            set;
        }

        /// <summary>
        /// When set, two of the MaxLines budget are reserved for the town and county lines, which
        /// Format appends just before the postcode line.
        /// </summary>
        [DefaultValue(false)]
        [Description("Should the town and county always be placed in the last two lines")]
        public bool FixTownCounty
        {
            get;
            set;
        }

        /// <summary>
        /// When false, the postcode stays on its layout line and the appended last line is kept as
        /// an empty placeholder.
        /// </summary>
        [DefaultValue(false)]
        [Description("Should the postcode always be placed in the last line")]
        public bool FixPostcode
        {
            get;
            set;
        }

        /// <summary>
        /// CountryDefault keeps the casing from the country's group rules; any other value
        /// overrides it for every element except Town. It takes effect only when the country's
        /// layout names a group that has casing rules.
        /// </summary>
        [DefaultValue(AddressElementCase.CountryDefault)]
        [Description("The case that all the address elements except the town should be converted to")]
        public virtual AddressElementCase Casing
        {
            get;
            set;
        }

        /// <summary>
        /// Applies to the Town element only, with the same CountryDefault rule as Casing.
        /// </summary>
        [DefaultValue(AddressElementCase.CountryDefault)]
        [Description("The case that the town should be converted to")]
        public virtual AddressElementCase TownCasing
        {
            get;
            set;
        }

        [DefaultValue(false)]
        [Description("Should the organisation name, if any, be excluded from the formatted address")]
        public bool ExcludeOrganisation
        {
            get;
            set;
        }

        /// <summary>
        /// When set, one line of the MaxLines budget is reserved for the building line, which
        /// Format inserts first.
        /// </summary>
        [DefaultValue(false)]
        [Description("Should the building name/number always be placed in the first line")]
        public virtual bool FixBuilding
        {
            get;
            set;
        }

        private class Location {

            public int Line { get; set; }

            public int Position { get; set; }

            public override string ToString()
            {
                return this.Line.ToString() + "," + this.Position.ToString();
            }
        }

        /// <summary>
        /// One row of the layout table. The static constructor assigns the i-th property from the
        /// i-th column, so the order of these declarations has to follow the column order of the
        /// resource.
        /// </summary>
        private class CountryFormat
        {
            public string Language { get; set; }
            public string Country { get; set; }
            public string CountryCode { get; set; }
            public string ISO3166 { get; set; }
            public Location Company { get; set; }
            public Location Department { get; set; }
            public string PreContact { get; set; }
            public bool SalutationLine { get; set; }
            public Location Salutation { get; set; }
            public Location FirstName { get; set; }
            public Location Initials { get; set; }
            public Location Preposition { get; set; }
            public Location LastName { get; set; }
            public Location Seniority { get; set; }
            public Location NameSuffix { get; set; }
            public Location JobTitle { get; set; }
            public Location SubBuilding { get; set; }
            public Location SubBuildingNumberPrefix { get; set; }
            public Location SubBuildingNumber { get; set; }
            public Location SubBuildingNumberSuffix { get; set; }
            public Location BuildingNumberPrefix { get; set; }
            public Location BuildingNumber { get; set; }
            public Location BuildingNumberSuffix { get; set; }
            public Location StreetAddress { get; set; }
            public Location Zone { get; set; }
            public Location Locality { get; set; }
            public Location Postcode1 { get; set; }
            public Location Postcode2 { get; set; }
            public Location City { get; set; }
            public Location SortingCode { get; set; }
            public Location Province { get; set; }
            public bool EmptyLine { get; set; }
            public Location PoBox { get; set; }
            public Location PoBoxPostcode { get; set; }
            public Location PoBoxCity { get; set; }
            public Location PoBoxSortingCode { get; set; }
            public Location PoBoxProvince { get; set; }
            public Location CountryName { get; set; }
            public string BeforePostcode { get; set; }
            public string AfterPostcode { get; set; }
            public string BeforeStreetAddress { get; set; }
            public string BeforeBuildingNumber { get; set; }
            public string BeforeProvince { get; set; }
            public string BeforeTown { get; set; }
            public string BeforeSortingCode { get; set; }
            public bool ShowMailingAndStreetAddress { get; set; }
            public string PoBoxName { get; set; }
            /// <summary>
            /// Key into CaseTransformations; null means no casing rules are applied for this
            /// country.
            /// </summary>
            public int? Group { get; set; }
        }

        /// <summary>
        /// Rewrites the postcode with a regex replacement. It returns the same address when the
        /// postcode is empty or unchanged, and otherwise builds a new PafAddress from it and sets
        /// the rewritten postcode on that.
        /// </summary>
        private class PostcodeAddressTransformer : IAddressTransformer
        {
            public Regex Regex { get; set; }
            public string Replace { get; set; }
            public IPafAddress Transform(IPafAddress address, InternationalAddressFormatter formatter)
            {
                if (String.IsNullOrEmpty(address?.Postcode))
                {
                    return address;
                }

                var originalPostcode = address.Postcode;
                var newPostcode = this.Regex.Replace(address.Postcode, this.Replace);

                if (newPostcode == originalPostcode)
                {
                    return address;
                }

                address = new PafAddress(address);
                address.Postcode = newPostcode;

                return address;
            }
        }

        /// <summary>
        /// Keyed by the ISO3166 column, holding one layout per code.
        /// </summary>
        private static readonly IDictionary<string, CountryFormat> CountryFormats;

        static InternationalAddressFormatter()
        {
            // The index of each property in this array is used as the column index of the record
            // below.
            var properties = typeof(CountryFormat).GetProperties();

            using (var resourceFileStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Vellavia.Address.Core.Resources.GRCAddressFormats.txt"))
            {
                using (var resourceFileReader = new StreamReader(resourceFileStream))
                {
                    using (var formatsCsv = new DelimitedReader(resourceFileReader))
                    {
                        // The layout resource is tab-delimited, with double quotes for quoted
                        // fields.
                        formatsCsv.Delimiter = "\t";
                        formatsCsv.Quote = "\"";

                        // Rows with a Language value are dropped, and the first row for each
                        // ISO3166 code wins. Grouping before ToDictionary keeps duplicate codes
                        // from throwing.
                        CountryFormats = formatsCsv.Select(record =>
                            {
                                var format = new CountryFormat();

                                for (var i = 0; i < properties.Length; i++)
                                {
                                    var property = properties[i];
                                    object value;

                                    if (property.PropertyType == typeof(bool))
                                    {
                                        // Only the exact text "T" reads as true; any other text,
                                        // including an empty cell, gives false.
                                        value = record[i] == "T";
                                    }
                                    else if (property.PropertyType == typeof(Location))
                                    {
                                        // An empty cell leaves the Location null, and Format then
                                        // leaves that element out entirely.
                                        if (!String.IsNullOrEmpty(record[i]))
                                        {
                                            var split = record[i].Split(new[] { ',' });

                                            var location = new Location()
                                            {
                                                Line = Int32.Parse(split[0]),
                                                Position = Int32.Parse(split[1])
                                            };

                                            value = location;
                                        }
                                        else
                                        {
                                            value = null;
                                        }
                                    }
                                    else
                                    {
                                        // The remaining types, such as the string columns and the
                                        // nullable Group, are converted from the cell text.
                                        value = Vellavia.Utilities.Reflection.TypeConverter.ChangeType(record[i], property.PropertyType);
                                    }


                                    property.SetValue(format, value);
                                }

                                return format;
                            }
                            )
                            .ToList()
                            .Where(format => String.IsNullOrEmpty(format.Language))
                            .GroupBy(format => format.ISO3166)
                            .Select(group => group.First())
                            .ToDictionary(format => format.ISO3166);
                    }
                }
            }

            // The casing resource is line based. An integer line starts a new group, and each
            // "Key:Value" line after it fills that group's transformer. "All" sets every element,
            // and a later element line overrides it because the indexer assigns.
            // "ThoroughfareType" sets the type-word casing, and "SortingCode" lines are skipped.
            // Any other key must name a PAFAddressElements value or Enum.Parse throws.
            CaseTransformations = new Dictionary<int, CaseAddressTransformer>();

            using (var resourceFileStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Vellavia.Address.Core.Resources.GRCCaseTransformations.txt"))
            {
                using (var resourceFileReader = new StreamReader(resourceFileStream))
                {
                    CaseAddressTransformer transformer = null;
                    string line;

                    while ((line = resourceFileReader.ReadLine()) != null)
                    {
                        int group;

                        if (Int32.TryParse(line, out group))
                        {
                            transformer = new CaseAddressTransformer();
                            // A repeated group number makes Add throw, which fails the whole type
                            // initialiser.
                            CaseTransformations.Add(group, transformer);
                        }
                        else
                        {
                            // Lines are trimmed before splitting, so indentation in the resource
                            // is allowed.
                            var split = line.Trim().Split(new[] { ':' });

                            if (split[0] == "Culture")
                            {
                                transformer.Culture = System.Globalization.CultureInfo.GetCultureInfo(split[1]);
                            }
                            else if (split[0] == "All")
                            {
                                var casing = (StringCasing)Enum.Parse(typeof(StringCasing), split[1]);
                                foreach (PAFAddressElements element in Enum.GetValues(typeof(PAFAddressElements)))
                                {
                                    transformer.CaseTransformations[element] = casing;
                                }
                            }
                            else if (split[0] == "ThoroughfareType")
                            {
                                transformer.ThorofareTypeCase = (StringCasing)Enum.Parse(typeof(StringCasing), split[1]);
                            }
                            else if (split[0] != "SortingCode")
                            {
                                var element = (PAFAddressElements)Enum.Parse(typeof(PAFAddressElements), split[0]);
                                var casing = (StringCasing)Enum.Parse(typeof(StringCasing), split[1]);

                                transformer.CaseTransformations[element] = casing;
                            }
                        }
                    }
                }
            }
            
            // Each line holds a country code, a regex pattern and a replacement, separated by
            // tabs. A repeated country code makes Add throw, and the patterns are compiled because
            // they are reused on every Format call.
            PostcodeTransformations = new Dictionary<string, InternationalAddressFormatter.PostcodeAddressTransformer>();
            
            using (var resourceFileStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Vellavia.Address.Core.Resources.GRCPostcodeTransformations.txt"))
            {
                using (var resourceFileReader = new StreamReader(resourceFileStream))
                {
                    string line;

                    while ((line = resourceFileReader.ReadLine()) != null)
                    {
                        var split = line.Split(new[] { '\t' });

                        var countryCode = split[0];

                        var transformer = new PostcodeAddressTransformer()
                        {
                            Regex = new Regex(split[1], RegexOptions.Compiled),
                            Replace = split[2]
                        };

                        PostcodeTransformations.Add(countryCode, transformer);
                    }
                }
            }
            

        }

        /// <summary>
        /// Keyed by the Group column of the layout table.
        /// </summary>
        private static readonly IDictionary<int, CaseAddressTransformer> CaseTransformations;

        /// <summary>
        /// Keyed by the same country code that Format uses to look up layouts.
        /// </summary>
        private static readonly IDictionary<string, InternationalAddressFormatter.PostcodeAddressTransformer> PostcodeTransformations;

        private interface IAddressTransformer
        {
            IPafAddress Transform(IPafAddress address, InternationalAddressFormatter formatter);
        }

        /// <summary>
        /// One element placed in the output. Prefix replaces the default single space before a part
        /// that is not first on its line, and "$" in Prefix or Suffix is written as a space. Fixed
        /// keeps the part, and so its line, even when Text is empty.
        /// </summary>
        private class AddressPart
        {
            public Location Location { get; set; }

            public string Text { get; set; }

            public string Prefix { get; set; }

            public string Suffix { get; set; }

            public bool Fixed { get; set; }
        }

        public string[] Format(IPafAddress address)
        {
            CountryFormat format;
            // The layout must exist before anything else, because the group and every Location
            // come from it.
            CountryFormats.TryGetValue(this.Country, out format);

            if (format == null)
            {
                throw new NotSupportedException("No format available for country " + this.Country);
            }

            // Casing runs before the postcode rewrite, so the regex sees the postcode as already
            // cased.
            if (format.Group != null && CaseTransformations.TryGetValue(format.Group.Value, out var transformer))
            {
                address = transformer.Transform(address, this);
            }

            if (PostcodeTransformations.TryGetValue(this.Country, out var postcodeTransformer))
            {
                address = postcodeTransformer.Transform(address, this);
            }

            // Each field is placed by the layout column shown beside it. When a dependant
            // thoroughfare exists, it takes the street slot and the thoroughfare moves to the Zone
            // slot. For example, dependant "Mill Lane" with thoroughfare "High Street" gives
            // street "Mill Lane" and zone "High Street".
            var allParts = new List<AddressPart>()
            {
                new AddressPart() { Location = format.Company, Text = address.Organisation },
                new AddressPart() { Location = format.Department, Text = address.Department },
                new AddressPart() { Location = format.SubBuildingNumber, Text = address.SubBuildingName },
                new AddressPart() { Location = format.BuildingNumber, Text = address.BuildingNo, Prefix = format.BeforeBuildingNumber },
                new AddressPart() { Location = format.SubBuilding, Text = address.BuildingName },
                new AddressPart() { Location = format.PoBox, Text = address.PoBox },
                new AddressPart() { Location = format.StreetAddress, Text = String.IsNullOrEmpty(address.DependantThorofare) ? address.Thorofare : address.DependantThorofare, Prefix = format.BeforeStreetAddress},
                new AddressPart() { Location = format.Zone, Text = String.IsNullOrEmpty(address.DependantThorofare) ? "" : address.Thorofare },
                new AddressPart() { Location = format.Locality, Text = address.DependantLocality },
                new AddressPart() { Location = format.City, Text = address.Locality, Prefix = format.BeforeTown },
                new AddressPart() { Location = format.Province, Text = address.County, Prefix = format.BeforeProvince },
                new AddressPart() { Location = format.Postcode1, Text = address.Postcode, Prefix = format.BeforePostcode, Suffix = format.AfterPostcode },
            };

            // These indexes follow the order of the initialiser above, so reordering that list
            // changes which part each variable refers to.
            var orgPart = allParts[0];
            var deptPart = allParts[1];
            var subPart = allParts[2];
            var bnuPart = allParts[3];
            var bnaPart = allParts[4];
            var townPart = allParts[9];
            var countyPart = allParts[10];
            var postcodePart = allParts[11];

            var parts = allParts
                .Where(p => p.Location != null && !String.IsNullOrEmpty(p.Text))
                .GroupBy(p => p.Location.Line)
                .OrderBy(line => line.Key)
                .Select(line => line.OrderBy(p => p.Location.Position).ToList())
                .ToList();

            // The budget of freely arranged lines is MaxLines less one for a fixed building line
            // and two for fixed town and county lines.
            var maxLines = MaxLines;

            if (FixBuilding)
            {
                maxLines--;
            }

            if (FixTownCounty)
            {
                maxLines -= 2;
            }


            // The three building parts are taken from wherever the layout put them and gathered
            // into a new first line. They keep their layout order of line, then position.
            if (FixBuilding)
            {
                parts.ForEach(line => line.Remove(subPart));
                parts.ForEach(line => line.Remove(bnuPart));
                parts.ForEach(line => line.Remove(bnaPart));

                var bnaBnuLines = new[] { subPart, bnaPart, bnuPart }
                    .Where(part => part.Location != null && !String.IsNullOrEmpty(part.Text))
                    .OrderBy(part => part.Location.Line)
                    .ThenBy(part => part.Location.Position)
                    .ToList();

                parts.Insert(0, bnaBnuLines);

                for (var i = 1; i < bnaBnuLines.Count; i++)
                {
                    if (bnaBnuLines[i-1].Location.Line < bnaBnuLines[i].Location.Line)
                    {
                        if (String.IsNullOrEmpty(bnaBnuLines[i].Prefix))
                        {
                            bnaBnuLines[i].Prefix = ",$";
                        }
                        else
                        {
                            bnaBnuLines[i].Prefix = "," + bnaBnuLines[i].Prefix;
                        }
                    }
                }

                // The list is already inserted as the first line, so this placeholder keeps that
                // line in place when no building parts exist.
                if (bnaBnuLines.Count == 0)
                {
                    bnaBnuLines.Add(new AddressPart());
                }

                bnaBnuLines.ForEach(part => part.Fixed = true);
            }

            // Two new lines are appended for the town and county. Both parts are fixed, so these
            // lines survive even when they are empty.
            if (FixTownCounty)
            {
                var townLine = new List<AddressPart>();
                parts.Add(townLine);

                var countyLine = new List<AddressPart>();
                parts.Add(countyLine);

                parts.ForEach(line => line.Remove(townPart));
                parts.ForEach(line => line.Remove(countyPart));
                
                townLine.Add(townPart);
                countyLine.Add(countyPart);

                townPart.Fixed = true;
                countyPart.Fixed = true;
            }


            // The postcode line is always last at this point, and the padding and merging below
            // keep it last.
            var postcodeLine = new List<AddressPart>();
            parts.Add(postcodeLine);

            if (FixPostcode)
            {
                parts.ForEach(line => line.Remove(postcodePart));
                postcodeLine.Add(postcodePart);
                postcodePart.Fixed = true;
            }
            else
            {
                postcodeLine.Add(new AddressPart() { Fixed = true });
            }


            if (ExcludeOrganisation)
            {
                parts.ForEach(line => line.RemoveAll(part => part == orgPart || part == deptPart));
            }


            // Empty unfixed parts are removed, and then lines left with no parts are dropped, so
            // an absent organisation does not leave a blank line.
            parts.ForEach(line => line.RemoveAll(part => string.IsNullOrEmpty(part.Text) && !part.Fixed));
            parts.RemoveAll(line => line.Count == 0);


            // Padding lines go before the postcode line, and also before the town and county lines
            // when those are fixed. For example, with MaxLines 5 and the parts [street, town,
            // county, postcode], the first insert goes at 4-2-1 = 1, and a second insert at 2
            // brings the count to 6.
            while (parts.Count < MaxOutputLines)
            {
                var emptyLine = new List<AddressPart>() { new AddressPart() { Fixed = true } };
                var index = parts.Count - (FixTownCounty ? 2 : 0) - 1;
                parts.Insert(index, emptyLine);
            }


            // The merge target is the last line of the free budget, moved down by one when the
            // building line occupies index 0.
            var line1 = maxLines - 1;

            if (FixBuilding)
            {
                line1++;
            }

            // Each pass appends the line after the target onto the target. For example, with
            // MaxLines 3 and no fixes, [org, street, locality, town, postcode] becomes [org,
            // street, "locality town", postcode], since the target is index 2.
            while (maxLines > 0 && parts.Count > MaxOutputLines)
            {
                var line2 = parts[line1 + 1];
                
                parts[line1].AddRange(line2);
                parts.RemoveAt(line1 + 1);
            }

            // A part that is not first is joined with its prefix, or with one space when it has
            // none. A suffix is written only when a following part on the same line has no prefix.
            // For example, "12" and "Main St" join as "12 Main St", and as "12, Main St" with
            // prefix ",$". A line holding only a placeholder comes out as an empty string.
            return parts.Where(line => line.Count > 0).Select(line => string.Join("", line.Select((part, index) =>
            {
                var text = part.Text;

                if (index > 0)
                {
                    if (!String.IsNullOrEmpty(part.Prefix))
                    {
                        text = part.Prefix.Replace("$", " ") + text;
                    }
                    else
                    {
                        text = " " + text;
                    }
                }

                if (index < line.Count - 1 && String.IsNullOrEmpty(line[index+1].Prefix) &&!String.IsNullOrEmpty(part.Suffix))
                {
                    text += part.Suffix.Replace("$", " ");
                }

                return text;
            })))
            .ToArray();
        }

        /// <summary>
        /// Lets callers check a code before setting Country, since Format throws for codes without
        /// a layout.
        /// </summary>
        public static bool FormatExists(string countryCode)
        {
            return InternationalAddressFormatter.CountryFormats.ContainsKey(countryCode);
        }

        /// <summary>
        /// Recases every element except Country and the three Pnr elements. For each one it uses
        /// the group's setting, or ProperCase when the group has none, unless the formatter's
        /// Casing or TownCasing overrides it. Missing values are written back as empty strings.
        /// </summary>
        private class CaseAddressTransformer : IAddressTransformer
        {
            public CaseAddressTransformer()
            {
                this.Culture = System.Globalization.CultureInfo.CurrentCulture;
                this.CaseTransformations = new Dictionary<PAFAddressElements, StringCasing>();
            }

            public IDictionary<PAFAddressElements, StringCasing> CaseTransformations { get; }

            public StringCasing? ThorofareTypeCase { get; set; }

            public System.Globalization.CultureInfo Culture { get; set; }

            public IPafAddress Transform(IPafAddress address, InternationalAddressFormatter formatter)
            {
                if (address == null)
                {
                    return address;
                }

                var addressCopy = new PafAddress(address);

                foreach (var element in CaseAddressTransformer.AllElements)
                {
                    StringCasing casing;
                    if (!this.CaseTransformations.TryGetValue(element, out casing))
                    {
                        casing = StringCasing.ProperCase;
                    }

                    StringCasing? overriddenCasing = null;

                    if (element == PAFAddressElements.Town)
                    {
                        overriddenCasing = GetCasingOverride(formatter.TownCasing);
                    }
                    else
                    {
                        overriddenCasing = GetCasingOverride(formatter.Casing);
                    }

                    if (overriddenCasing != null)
                    {
                        casing = overriddenCasing.Value;
                    }

                    // The null check means a missing element is set to "" on the new address.
                    var originalElementValue = addressCopy.GetElement(element) ?? "";
                    var elementValue = originalElementValue;

                    switch (casing)
                    {
                        case StringCasing.LowerCase:
                            elementValue = elementValue.ToLower(this.Culture);
                            break;

                        case StringCasing.UpperCase:
                            elementValue = elementValue.ToUpper(this.Culture);
                            break;

                        case StringCasing.ProperCase:
                            elementValue = elementValue.ToProper(culture: this.Culture);
                            break;
                    }


                    // Type words are recased separately only when the group defines a type casing,
                    // that casing differs from the element's, and the formatter supplied no
                    // override.
                    if (element == PAFAddressElements.Thoroughfare)
                    {
                        if (this.ThorofareTypeCase != null && this.ThorofareTypeCase != casing && overriddenCasing == null)
                        {
                            // Splitting on word boundaries gives alternating word and separator
                            // pieces, with "" at the ends. Leading pieces found in the word list
                            // get the type casing, while spaces, dots and empty pieces are passed
                            // over. The first other piece stops the walk, so only the leading type
                            // words change. For example, if "rue" were listed, with upper case as
                            // the element casing and lower case as the type casing, "RUE DU LAC"
                            // would become "rue DU LAC".
                            var words = Regex.Split(elementValue, @"\b");
                            for (var i = 0; i < words.Length; i++)
                            {
                                var word = words[i].ToLowerInvariant();

                                // Binary search depends on the list having been sorted when it was
                                // loaded. The piece is lowercased first because the list is stored
                                // in lower case.
                                if (Array.BinarySearch(ThorofareTypeWords, word) >= 0)
                                {
                                    switch (this.ThorofareTypeCase.Value)
                                    {
                                        case StringCasing.LowerCase:
                                            word = word.ToLower(this.Culture);
                                            break;

                                        case StringCasing.UpperCase:
                                            word = word.ToUpper(this.Culture);
                                            break;

                                        case StringCasing.ProperCase:
                                            word = word.ToProper(culture: this.Culture);
                                            break;
                                    }

                                    words[i] = word;
                                }
                                else if ((word != "") && (word != " ") && (word != "."))
                                {
                                    break;
                                }
                            }

                            elementValue = string.Join("", words);
                        }
                    }

                    addressCopy.SetElement(element, elementValue);
                }

                return addressCopy;
            }

            /// <summary>
            /// These four elements are never read or written by the transformer.
            /// </summary>
            static readonly PAFAddressElements[] AllElements = Enum.GetValues(typeof(PAFAddressElements))
                .OfType<PAFAddressElements>()
                .Except(new[] { PAFAddressElements.Country, PAFAddressElements.PnrDependentThoroughfare, PAFAddressElements.PnrLocality, PAFAddressElements.PnrThoroughfare } )
                .ToArray();

            static readonly string[] ThorofareTypeWords;

            /// <summary>
            /// Blank lines and lines starting with ";" are skipped. The rest are lowercased without
            /// trimming and then sorted, so that Transform can search them with BinarySearch.
            /// </summary>
            static CaseAddressTransformer()
            {
                using (var resourceFileStream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("Vellavia.Address.Core.Resources.ThorofareTypeWords.txt"))
                {
                    using (var resourceFileReader = new StreamReader(resourceFileStream))
                    {
                        var words = new List<string>();

                        while (true)
                        {
                            var line = resourceFileReader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            if (line == String.Empty)
                            {
                                continue;
                            }

                            if (line.StartsWith(";"))
                            {
                                continue;
                            }

                            line = line.ToLowerInvariant();

                            words.Add(line);
                        }

                        words.Sort();

                        ThorofareTypeWords = words.ToArray();
                    }
                }
            }

            /// <summary>
            /// CountryDefault gives null, which keeps the casing from the group's rules; any value
            /// outside the four known ones throws.
            /// </summary>
            StringCasing? GetCasingOverride(AddressElementCase casing)
            {
                switch (casing)
                {
                    case AddressElementCase.CountryDefault:
                        return null;

                    case AddressElementCase.Proper:
                        return StringCasing.ProperCase;

                    case AddressElementCase.Upper:
                        return StringCasing.UpperCase;

                    case AddressElementCase.Lower:
                        return StringCasing.LowerCase;

                    default:
                        throw new ArgumentOutOfRangeException("casing");
                }
            }
        }
    }
}
