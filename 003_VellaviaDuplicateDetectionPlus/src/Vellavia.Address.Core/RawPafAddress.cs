/*
 * Holds one postal address record in two forms. The public properties return the stored values.
 * The explicit IPafAddress members return a derived view, in which a building number mixed into a
 * building name is split out into its own field. FormatAddress computes that view on first read
 * and caches it in the _formatted fields, and ReformatAddress throws the cache away whenever one
 * of the four affected setters runs. Writes through the derived view first call SaveFormatting, so
 * the stored fields take on the derived split before the new value goes in. The constructors copy
 * one record or reduce several to the values they share, and MergeWith fills a copy's gaps from a
 * second record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Vellavia.Address.Core.Formatting;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Location;

namespace Vellavia.Address.Core
{
    [ComVisible(true)]
    public class RawPafAddress : IMultipleCountiesPafAddress
    {
        /// <summary>
        /// Matches a number at the start of a building name, followed by a space: digits, an
        /// optional letter and an optional "-" range, ignoring case. For "12A-14 ROSE COURT" the
        /// match is "12A-14 ", and "ROSE COURT" is left over.
        /// </summary>
        private static readonly Regex BuildingNameNumber = new Regex(@"^[0-9]+[a-z]?(-[0-9]+[a-z]?)? ",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Stored values of the four fields that FormatAddress may rearrange. Their setters clear
        /// the derived cache, so write these fields directly only when the cache is empty or
        /// already holds the same values.
        /// </summary>
        private uint _buildingNumber;
        private string _subBuildingName;
        private string _buildingName;
        private string _dependantThoroughfareName;

        /// <summary>
        /// Cache of the derived view. Only _formattedBuildingNumber marks whether it is valid: null
        /// means stale. FormatAddress always leaves it non-null, using an empty string when there
        /// is no number.
        /// </summary>
        private string _formattedSubBuildingName;
        private string _formattedBuildingName;
        private string _formattedBuildingNumber;
        private string _formattedDependantThorofareName;

        /// <summary>
        /// One formatter instance shared by every address whose constructor chains to the
        /// parameterless one. Description uses it to produce its lines.
        /// </summary>
        private static readonly IAddressFormatter DefaultAddressFormatter = new DefaultFormatter();

        /// <summary>
        /// Uses the UK postcode system singleton and the shared default formatter. Text fields
        /// start as null.
        /// </summary>
        public RawPafAddress()
        {
            PostcodeSystem = UKPostcodeSystem.Instance;
            PartialAddressFormatter = DefaultAddressFormatter;
        }

        /// <summary>
        /// With blank set to true, the text fields start as empty strings instead of null. NodeID,
        /// the numeric keys and Point keep their defaults. Writing the private fields directly
        /// needs no cache reset, because nothing has been formatted yet.
        /// </summary>
        public RawPafAddress(bool blank) : this()
        {
            if (blank)
            {
                PostcodeType = "";
                Organisation = "";
                Department = "";
                _subBuildingName = "";
                _buildingName = "";
                _dependantThoroughfareName = "";
                DependentThoroughfareDesc = "";
                ThoroughfareName = "";
                ThoroughfareDesc = "";
                DoubleDependantLocality = "";
                DependantLocality = "";
                Locality = "";
                Postcode = "";
                Dps = "";
                PoBox = "";
                PostalCounty = "";
                TraditionalCounty = "";
                AdministrativeCounty = "";
                CountryISO2 = "";
            }
        }

        /// <summary>
        /// Copies the source's stored values, not its derived view, because SubBuildingName,
        /// BuildingName and DependentThoroughfareName here are the public getters for the stored
        /// fields. Writing the private fields skips the cache reset, since the new object's cache
        /// starts empty. The postcode system and formatter come from the source, because this
        /// constructor does not chain to the parameterless one.
        /// </summary>
        public RawPafAddress(RawPafAddress clone)
        {
            PostcodeSystem = clone.PostcodeSystem;
            PartialAddressFormatter = clone.PartialAddressFormatter;

            NodeID = clone.NodeID;
            AddressKey = clone.AddressKey;
            OrganisationKey = clone.OrganisationKey;
            PostcodeType = clone.PostcodeType;
            Organisation = clone.Organisation;
            Department = clone.Department;
            _buildingNumber = clone.BuildingNumber;
            _subBuildingName = clone.SubBuildingName;
            _buildingName = clone.BuildingName;
            _dependantThoroughfareName = clone.DependentThoroughfareName;
            DependentThoroughfareDesc = clone.DependentThoroughfareDesc;
            ThoroughfareName = clone.ThoroughfareName;
            ThoroughfareDesc = clone.ThoroughfareDesc;
            DoubleDependantLocality = clone.DoubleDependantLocality;
            DependantLocality = clone.DependantLocality;
            Locality = clone.Locality;
            Postcode = clone.Postcode;
            Dps = clone.Dps;
            PoBox = clone.PoBox;
            PostalCounty = clone.PostalCounty;
            TraditionalCounty = clone.TraditionalCounty;
            AdministrativeCounty = clone.AdministrativeCounty;
            Point = clone.Point;
            CountryISO2 = clone.CountryISO2;
            TotalChildren = clone.TotalChildren;
            UMRRN = clone.UMRRN;
        }

        /// <summary>
        /// Reduces several records to one that keeps a field only where every record agrees. The
        /// first record supplies the starting values, and each later record can clear them.
        /// </summary>
        public RawPafAddress(RawPafAddress[] multiple)
        {
            // With no records nothing is assigned, so PostcodeSystem and PartialAddressFormatter
            // stay null along with every other field.
            if (multiple.Length == 0)
                return;

            PostcodeSystem = multiple[0].PostcodeSystem;
            PartialAddressFormatter = multiple[0].PartialAddressFormatter;
            NodeID = multiple[0].NodeID;
            AddressKey = multiple[0].AddressKey;
            OrganisationKey = multiple[0].OrganisationKey;
            PostcodeType = multiple[0].PostcodeType;
            Organisation = multiple[0].Organisation;
            Department = multiple[0].Department;
            _buildingNumber = multiple[0]._buildingNumber;
            _subBuildingName = multiple[0]._subBuildingName;
            _buildingName = multiple[0]._buildingName;
            _dependantThoroughfareName = multiple[0]._dependantThoroughfareName;
            DependentThoroughfareDesc = multiple[0].DependentThoroughfareDesc;
            ThoroughfareName = multiple[0].ThoroughfareName;
            ThoroughfareDesc = multiple[0].ThoroughfareDesc;
            DoubleDependantLocality = multiple[0].DoubleDependantLocality;
            DependantLocality = multiple[0].DependantLocality;
            Locality = multiple[0].Locality;
            Postcode = multiple[0].Postcode;
            Dps = multiple[0].Dps;
            PoBox = multiple[0].PoBox;
            PostalCounty = multiple[0].PostalCounty;
            TraditionalCounty = multiple[0].TraditionalCounty;
            AdministrativeCounty = multiple[0].AdministrativeCounty;
            Point = multiple[0].Point;
            CountryISO2 = multiple[0].CountryISO2;
            UMRRN = multiple[0].UMRRN;

            // TotalChildren is the only field that is summed rather than compared: children counts
            // of 3, 2 and 0 give 5.
            TotalChildren = multiple.Sum(a => a.TotalChildren);

            // This is a pairwise reduction, so once a field reaches its default it stays there.
            // Localities BURY, BURY and RAMSBOTTOM give BURY after the second record and null
            // after the third. Building numbers 12 and 14 give 0.
            for (int i = 1; i < multiple.Length; i++)
            {
                NodeID = FindCommonDetails(NodeID, multiple[i].NodeID);
                AddressKey = FindCommonDetails(AddressKey, multiple[i].AddressKey);
                OrganisationKey = FindCommonDetails(OrganisationKey, multiple[i].OrganisationKey);
                PostcodeType = FindCommonDetails(PostcodeType, multiple[i].PostcodeType);
                Organisation = FindCommonDetails(Organisation, multiple[i].Organisation);
                Department = FindCommonDetails(Department, multiple[i].Department);
                _buildingNumber = FindCommonDetails(_buildingNumber, multiple[i]._buildingNumber);
                _subBuildingName = FindCommonDetails(_subBuildingName, multiple[i]._subBuildingName);
                _buildingName = FindCommonDetails(_buildingName, multiple[i]._buildingName);
                _dependantThoroughfareName =
                    FindCommonDetails(_dependantThoroughfareName, multiple[i]._dependantThoroughfareName);
                DependentThoroughfareDesc =
                    FindCommonDetails(DependentThoroughfareDesc, multiple[i].DependentThoroughfareDesc);
                ThoroughfareName = FindCommonDetails(ThoroughfareName, multiple[i].ThoroughfareName);
                ThoroughfareDesc = FindCommonDetails(ThoroughfareDesc, multiple[i].ThoroughfareDesc);
                DoubleDependantLocality =
                    FindCommonDetails(DoubleDependantLocality, multiple[i].DoubleDependantLocality);
                DependantLocality = FindCommonDetails(DependantLocality, multiple[i].DependantLocality);
                Locality = FindCommonDetails(Locality, multiple[i].Locality);
                Postcode = FindCommonDetails(Postcode, multiple[i].Postcode);
                Dps = FindCommonDetails(Dps, multiple[i].Dps);
                PoBox = FindCommonDetails(PoBox, multiple[i].PoBox);
                PostalCounty = FindCommonDetails(PostalCounty, multiple[i].PostalCounty);
                TraditionalCounty = FindCommonDetails(TraditionalCounty, multiple[i].TraditionalCounty);
                AdministrativeCounty = FindCommonDetails(AdministrativeCounty, multiple[i].AdministrativeCounty);
                Point = FindCommonDetails(Point, multiple[i].Point);
                CountryISO2 = FindCommonDetails(CountryISO2, multiple[i].CountryISO2);
                UMRRN = FindCommonDetails(UMRRN, multiple[i].UMRRN);
            }
        }

        /// <summary>
        /// Returns common when it is non-null and equal to next by Equals; otherwise returns
        /// default(T), which is null for strings and 0 for uint. A value type is never null, so for
        /// uint only the equality test decides.
        /// </summary>
        private static T FindCommonDetails<T>(T common, T next)
            => (common != null && common.Equals(next)) ? common : default(T);

        #region IPafAddress Members

        public virtual IPostcodeSystem PostcodeSystem { get; set; }

        public virtual IAddressFormatter PartialAddressFormatter { get; set; }

        public virtual string NodeID { get; set; }

        public int TotalChildren { get; set; }

        public virtual string Organisation { get; set; }

        public virtual string Department { get; set; }

        /// <summary>
        /// Sub Building, in format 1. 
        /// </summary>
        string IPafAddress.SubBuildingName
        {
            // Builds the cache first if it is stale, then returns the derived sub-building name.
            get
            {
                FormatAddress();
                return _formattedSubBuildingName;
            }
            // SaveFormatting writes the derived split of all four fields into the stored fields,
            // so the other values stay as the caller last read them. The assignment after it then
            // clears the cache.
            set
            {
                SaveFormatting(true);
                SubBuildingName = value;
            }
        }


        /// <summary>
        /// buiding name, in format 1.
        /// </summary>
        string IPafAddress.BuildingName
        {
            get
            {
                FormatAddress();
                return _formattedBuildingName;
            }
            // Same order as the sub-building setter: fix the derived split in place first, then
            // store the new name.
            set
            {
                SaveFormatting(true);
                BuildingName = value;
            }
        }

        /// <summary>
        /// Building Number in format 1.
        /// </summary>
        string IPafAddress.BuildingNo
        {
            // The derived number is text. It may hold letters, such as "14A" taken from the
            // building name, or be empty when there is no number.
            get
            {
                FormatAddress();
                return _formattedBuildingNumber;
            }
            // Passes false because SaveFormatting(true) itself calls this setter to store the
            // number; passing true here would recurse without end.
            set
            {
                SaveFormatting(false);
                // Null or empty text sets the number to 0.
                if (string.IsNullOrEmpty(value))
                    BuildingNumber = 0;
                else
                {
                    uint number;
                    // Text that parses as a uint goes into the numeric field: "14" stores 14.
                    if (uint.TryParse(value, out number))
                    {
                        BuildingNumber = number;
                    }
                    else
                    {
                        // Other text is appended to the stored building name, and the next
                        // FormatAddress splits it out again. With stored number 0 and name "ROSE
                        // COURT", the value "14A" stores "ROSE COURT 14A", which formats back to
                        // name "ROSE COURT" and number "14A".
                        if (!string.IsNullOrEmpty(BuildingName))
                            BuildingName = BuildingName + " " + value;
                        else
                            BuildingName = value;
                    }
                }
            }
        }

        /// <summary>
        /// Dependant Thorofare, in format 1
        /// </summary>
        string IPafAddress.DependantThorofare
        {
            // Joins the derived dependent thoroughfare name with its description when a
            // description is set.
            get
            {
                FormatAddress();
                if (!string.IsNullOrEmpty(DependentThoroughfareDesc))
                    return _formattedDependantThorofareName + " " + DependentThoroughfareDesc;
                return _formattedDependantThorofareName;
            }
            set
            {
                // Fixes the derived split first, then takes the value as the whole dependent
                // thoroughfare, description included.
                SaveFormatting(true);
                DependentThoroughfareName = value;
                DependentThoroughfareDesc = null; // * just combine with the _dependantThoroughfareName.
            }
        }

        /// <summary>
        /// Thoroughfare, in format 1.  
        /// </summary>
        string IPafAddress.Thorofare
        {
            // Built directly from the stored fields, because the thoroughfare is not part of the
            // derived split and no formatting runs: "HIGH STREET" with "NORTH" gives "HIGH STREET
            // NORTH".
            get
            {
                if (!string.IsNullOrEmpty(ThoroughfareDesc))
                    return ThoroughfareName + " " + ThoroughfareDesc;
                else
                    return ThoroughfareName;
            }
            set
            {
                // The value is taken as the whole thoroughfare, and the description is cleared so
                // the getter does not append an old description to it.
                ThoroughfareName = value;
                ThoroughfareDesc = null;
            }
        }

        /// <summary>
        /// Reads and writes PostalCounty only; the traditional and administrative counties are not
        /// consulted.
        /// </summary>
        string IPafAddress.County
        {
            get { return PostalCounty; }
            set { PostalCounty = value; }
        }

        public virtual uint AddressKey { get; set; }

        public virtual uint OrganisationKey { get; set; }

        /// <summary>
        /// Post Office postcode type
        ///   D - Delivery Point
        ///   L - Large User
        ///   S - Small User
        /// </summary>
        public virtual string PostcodeType { get; set; }

        public virtual uint BuildingNumber
        {
            get { return _buildingNumber; }
            // This setter and the sub-building, building name and dependent thoroughfare name
            // setters clear the derived cache, so the next derived read recomputes the split.
            set
            {
                _buildingNumber = value;
                ReformatAddress();
            }
        }

        /// <summary>
        /// Sub Building, in format 2. 
        /// </summary>
        public virtual string SubBuildingName
        {
            get { return _subBuildingName; }
            set
            {
                _subBuildingName = value;
                ReformatAddress();
            }
        }

        /// <summary>
        /// buiding name, in format 2.
        /// </summary>
        public virtual string BuildingName
        {
            get { return _buildingName; }
            set
            {
                _buildingName = value;
                ReformatAddress();
            }
        }

        /// <summary>
        /// Dependant Thorofare, in format 2
        /// </summary>
        public virtual string DependentThoroughfareName
        {
            get { return _dependantThoroughfareName; }
            set
            {
                _dependantThoroughfareName = value;
                ReformatAddress();
            }
        }

        /// <summary>
        /// Dependant thorofare description such as NORTH/SOUTH etc...
        /// </summary>
        public virtual string DependentThoroughfareDesc { get; set; }

        /// <summary>
        /// umber; Street Name, Road Name...
        /// </summary>
        public virtual string ThoroughfareName { get; set; }

        /// <summary>
        /// description: `north east` etc.
        /// </summary>
        public virtual string ThoroughfareDesc { get; set; }

        /// <summary>
        /// double dependant locality eg. HADLEY WOOD
        /// </summary>
        public virtual string DoubleDependantLocality { get; set; }

        /// <summary>
        /// post town/City eg NORTH SHORE (optional).
        /// </summary>
        public virtual string DependantLocality { get; set; }

        /// <summary>
        /// post town/City
        /// </summary>
        public virtual string Locality { get; set; }

        /// <summary>
        /// eg, BL9 8JL
        /// </summary>
        public virtual string Postcode { get; set; }

        public virtual string Dps { get; set; }

        public virtual string CountryISO2 { get; set; }

        public virtual uint UMRRN { get; set; }

        public virtual string PoBox { get; set; }

        /// <summary>
        /// Post Town counties, main designation. Use Administration/traditional county if empty.
        /// 
        /// Effective from February 2011 the PostalCounty field no longer exists, 
        /// so TraditionalCounty is now the only county field that should be used for postal (Latin) addresses. 
        /// Administrative Counties must be used for Welsh addresses there are separate Welsh Postal, Administrative and Traditional counties.
        /// </summary>
        public virtual string PostalCounty { get; set; }

        /// <summary>
        /// If empty use traditional county, if that is empty use the administration county.
        /// 
        /// Administrative Counties must be used for Welsh addresses there are separate Welsh Postal, Administrative and Traditional counties.
        /// </summary>
        public virtual string TraditionalCounty { get; set; }

        public virtual string AdministrativeCounty { get; set; }

        #endregion

        #region IPartialAddress Members

        string IPartialAddress.Description
        {
            // Builds a single-line description from the formatter's lines, dropping empty ones and
            // joining the rest with ", ". Lines "FLAT 1", "" and "BURY" give "FLAT 1, BURY".
            get
            {
                IPafAddress address = this;

                // When the postcode system asks for outcodes, the shortened postcode is assigned
                // on a PafAddress built from this record rather than on this record. For example,
                // "BL9 8JL" is reduced to its outcode.
                if (!string.IsNullOrEmpty(Postcode) && PostcodeSystem.UseOutcodeForPartialAddresses)
                {
                    address = new PafAddress(this);
                    address.Postcode = PostcodeSystem.ToDisplayFormat(PostcodeSystem.GetOutcode(address.Postcode));
                }

                var output = new List<string>(PartialAddressFormatter.Format(address));
                output.RemoveAll(string.IsNullOrEmpty);

                return string.Join(", ", output.ToArray());
            }
        }

        string IPartialAddress.ID
        {
            // Prefixes the node ID with "A": NodeID "123" gives "A123", and a null NodeID gives
            // "A".
            get { return "A" + NodeID; }
        }

        #endregion 

        #region IGeocodedAddress Members

        public virtual Point Point { get; set; }

        public virtual int PointStdDev { get; set; }

        #endregion

        // Formatting address

        private void FormatAddress()
        {
            // A non-null derived number means the cache is current, so repeated reads do no work.
            if (_formattedBuildingNumber != null)
                return;

            string subBuildingName = SubBuildingName;
            string buildingName = BuildingName;
            // A stored number of 0 means none and becomes an empty string.
            string buildingNumber = (BuildingNumber == 0 ? "" : BuildingNumber.ToString());
            string dependentThorofare = DependentThoroughfareName;

            // Order matters here. The leading-number split runs first, so a name loses its leading
            // number before the trailing-number check looks at what remains. With no sub-building,
            // "12 ROSE COURT" gives sub-building "12" and name "ROSE COURT", and the second step
            // then finds nothing to move.
            SplitBuildingNameNumber(ref buildingName, ref subBuildingName, ref buildingNumber, ref dependentThorofare);
            SplitFormat1BuildingName(ref buildingNumber, ref buildingName);

            _formattedBuildingName = buildingName;
            _formattedBuildingNumber = buildingNumber;
            _formattedDependantThorofareName = dependentThorofare;
            _formattedSubBuildingName = subBuildingName;
        }

        /// <summary>
        /// Clears the derived cache. FormatAddress tests only the number field, but all four are
        /// cleared together.
        /// </summary>
        private void ReformatAddress()
        {
            _formattedBuildingName = null;
            _formattedBuildingNumber = null;
            _formattedDependantThorofareName = null;
            _formattedSubBuildingName = null;
        }

        /// <summary>
        /// Writes the derived split back into the stored fields, so a later change through the
        /// derived view builds on what callers saw. The three direct writes leave the cache valid,
        /// because they store the cached values themselves.
        /// </summary>
        private void SaveFormatting(bool saveBuildingNo)
        {
            FormatAddress();

            _subBuildingName = _formattedSubBuildingName;
            _dependantThoroughfareName = _formattedDependantThorofareName;
            _buildingName = _formattedBuildingName;

            // The number goes through the BuildingNo setter, which stores numeric text in
            // BuildingNumber and appends other text to the building name. Each of its paths ends
            // in a setter that clears the cache.
            if (saveBuildingNo)
            {
                ((IPafAddress)this).BuildingNo = _formattedBuildingNumber;
            }
        }

        /// <summary>
        /// Moves a leading number off the building name. Without a sub-building, the number becomes
        /// the sub-building. With a sub-building, and no number or dependent thoroughfare yet, the
        /// number becomes the building number and the rest of the name becomes the dependent
        /// thoroughfare. In every other case nothing changes.
        /// </summary>
        private static void SplitBuildingNameNumber(ref string buildingName,
            ref string subBuildingName, ref string buildingNumber, ref string dependentThorofare)
        {
            if (string.IsNullOrEmpty(buildingName))
                return;

            Match nameNumberMatch = BuildingNameNumber.Match(buildingName);
            if (!nameNumberMatch.Success)
                return;

            // With no sub-building, "12A ROSE COURT" gives sub-building "12A" and name "ROSE
            // COURT". The match includes the space, so the remainder needs no trimming.
            if (string.IsNullOrEmpty(subBuildingName))
            {
                subBuildingName = nameNumberMatch.Value.Trim();
                buildingName = buildingName.Substring(nameNumberMatch.Length);
            }
            else
            {
                // With sub-building "FLAT 2", name "12 ROSE COURT" gives number "12", dependent
                // thoroughfare "ROSE COURT" and an empty name.
                if (string.IsNullOrEmpty(dependentThorofare) && string.IsNullOrEmpty(buildingNumber))
                {
                    buildingNumber = nameNumberMatch.Value.Trim();
                    dependentThorofare = buildingName.Substring(nameNumberMatch.Length);
                    buildingName = "";
                }
            }
        }

        /// <summary>
        /// Moves a number-like building name, or its number-like last word, into the building
        /// number. Does nothing when the name is empty or a number is already present.
        /// </summary>
        public static void SplitFormat1BuildingName(ref string buildingNumber, ref string buildingName)
        {
            if (string.IsNullOrEmpty(buildingName) || !string.IsNullOrEmpty(buildingNumber))
                return;

            // if determined that the building name is actually a number, then store the
            // building name in the building number, rather than the building name.
            if (IsFormat1BuildingName(buildingName))
            {
                // A whole name such as "12-14" or "B" becomes the number, and the name is emptied.
                buildingNumber = buildingName;
                buildingName = "";
                return;
            }

            // Otherwise see if we can get the number of the buidling out of the building name, 
            // where the Post Town has got merged in as the building name, which breaks the
            // building number field. e.g. "FARNHAM SURREY GU9"
            string[] names = buildingName.Split(' ');

            // Only the last space-separated word is tested, and it must be longer than one
            // character. That way a trailing single letter, as in "BLOCK B", stays in the name.
            bool shouldFix = false;
            if (names.Length > 0)
            {
                if (IsFormat1BuildingName(names[names.Length - 1]) && names[names.Length - 1].Length > 1)
                    shouldFix = true;
            }

            // A two-word name starting with UNIT keeps its number: "UNIT 14A" stays whole, while
            // "NORTH UNIT 14A" would be split.
            if (shouldFix && names.Length == 2 && names[0].Equals("UNIT", StringComparison.OrdinalIgnoreCase))
                shouldFix = false; // don't extract off 'Unit 1' in the building name format 1.

            if (shouldFix)
            {
                // The number is cut from the end of the name and trailing spaces are trimmed:
                // "ROSE COURT 14A" gives number "14A" and name "ROSE COURT".
                buildingNumber = names[names.Length - 1];
                buildingName =
                    buildingName.Substring(0, buildingName.Length - buildingNumber.Length).TrimEnd();
            }
        }

        /// <summary>
        /// Decides whether text looks like a building number that the numeric field cannot hold.
        /// Text that parses as a uint, such as "14", returns false because it belongs in
        /// BuildingNumber. Otherwise it returns true for any single character, for text that starts
        /// and ends with a digit ("12-14"), and for text that starts with a digit and ends with a
        /// digit followed by a letter ("14A"). The name must not be null; an empty string returns
        /// false.
        /// </summary>
        public static bool IsFormat1BuildingName(string name)
        {
            // e.g. to match:
            //  a fully numerical building number (then name instead must be used
            //  other cases where a building name is a single digit.
            //
            // This is done to accomdate for some bad addresses in PAF that the source
            // of the data separates out the town (now included with the building name) from the building number.
            // e.g. "River Centre Line GL9 1LL" and we need to check the last part of
            // "FARNHAM SURREY GU9" and return "GU9". 
            //
            // A perfectly valid building number should match: `^\d\w?\s?$` 
            // But since "went wrong places" we test for:
            //  1 digit building names and building names with 1 digit at start AND one digit at end.
            //  or 2 digits at start AND 1 digit at end

            uint num;
            if (uint.TryParse(name, out num))
                return false;

            if ((name.Length == 1) ||
                (name.Length > 1 && char.IsDigit(name[0]) && char.IsDigit(name[name.Length - 1])) ||
                (name.Length > 1 && char.IsDigit(name[0]) && char.IsDigit(name[name.Length - 2]) &&
                 char.IsLetter(name[name.Length - 1])))
                return true;

            return false;
        }

        /// <summary>
        /// Returns a copy of this record with its empty fields filled from the other record. A
        /// value present here wins, and neither input is changed. Strings count as empty when null
        /// or "", and numbers when 0. A null Locality here with "BURY" there gives "BURY", while
        /// "BURY" here stays "BURY".
        /// </summary>
        public virtual RawPafAddress MergeWith(RawPafAddress address)
        {
            RawPafAddress merged = new RawPafAddress(this);

            #region Merge strings

            if (string.IsNullOrEmpty(PostcodeType) && !string.IsNullOrEmpty(address.PostcodeType))
                merged.PostcodeType = address.PostcodeType;

            if (string.IsNullOrEmpty(Organisation) && !string.IsNullOrEmpty(address.Organisation))
                merged.Organisation = address.Organisation;

            if (string.IsNullOrEmpty(Department) && !string.IsNullOrEmpty(address.Department))
                merged.Department = address.Department;

            // The stored values, not the derived ones, are compared and copied. The copy's setters
            // clear its derived cache, so it re-splits the combined values on its next derived
            // read.
            if (string.IsNullOrEmpty(SubBuildingName) && !string.IsNullOrEmpty(address.SubBuildingName))
                merged.SubBuildingName = address.SubBuildingName;

            if (string.IsNullOrEmpty(BuildingName) && !string.IsNullOrEmpty(address.BuildingName))
                merged.BuildingName = address.BuildingName;

            if (string.IsNullOrEmpty(DependentThoroughfareName) && !string.IsNullOrEmpty(address.DependentThoroughfareName))
                merged.DependentThoroughfareName = address.DependentThoroughfareName;

            if (string.IsNullOrEmpty(DependentThoroughfareDesc) && !string.IsNullOrEmpty(address.DependentThoroughfareDesc))
                merged.DependentThoroughfareDesc = address.DependentThoroughfareDesc;

            if (string.IsNullOrEmpty(ThoroughfareName) && !string.IsNullOrEmpty(address.ThoroughfareName))
                merged.ThoroughfareName = address.ThoroughfareName;

            if (string.IsNullOrEmpty(ThoroughfareDesc) && !string.IsNullOrEmpty(address.ThoroughfareDesc))
                merged.ThoroughfareDesc = address.ThoroughfareDesc;

            if (string.IsNullOrEmpty(DoubleDependantLocality) && !string.IsNullOrEmpty(address.DoubleDependantLocality))
                merged.DoubleDependantLocality = address.DoubleDependantLocality;

            if (string.IsNullOrEmpty(DependantLocality) && !string.IsNullOrEmpty(address.DependantLocality))
                merged.DependantLocality = address.DependantLocality;

            if (string.IsNullOrEmpty(Locality) && !string.IsNullOrEmpty(address.Locality))
                merged.Locality = address.Locality;

            if (string.IsNullOrEmpty(Postcode) && !string.IsNullOrEmpty(address.Postcode))
                merged.Postcode = address.Postcode;

            if (string.IsNullOrEmpty(Dps) && !string.IsNullOrEmpty(address.Dps))
                merged.Dps = address.Dps;

            if (string.IsNullOrEmpty(PoBox) && !string.IsNullOrEmpty(address.PoBox))
                merged.PoBox = address.PoBox;

            if (string.IsNullOrEmpty(PostalCounty) && !string.IsNullOrEmpty(address.PostalCounty))
                merged.PostalCounty = address.PostalCounty;

            if (string.IsNullOrEmpty(TraditionalCounty) && !string.IsNullOrEmpty(address.TraditionalCounty))
                merged.TraditionalCounty = address.TraditionalCounty;

            if (string.IsNullOrEmpty(CountryISO2) && !string.IsNullOrEmpty(address.CountryISO2))
                merged.CountryISO2 = address.CountryISO2;

            #endregion

            #region Merge Numbers

            if (UMRRN == 0 && address.UMRRN != 0)
                merged.UMRRN = address.UMRRN;

            if (AddressKey == 0 && address.AddressKey != 0)
                merged.AddressKey = address.AddressKey;

            // BuildingNumber also goes through its setter, which clears the copy's derived cache.
            if (BuildingNumber == 0 && address.BuildingNumber != 0)
                merged.BuildingNumber = address.BuildingNumber;

            if (OrganisationKey == 0 && address.OrganisationKey != 0)
                merged.OrganisationKey = address.OrganisationKey;

            #endregion

            return merged;
        }
    }
}
