/*
 * Parses UK-style postcode text into Area, District, Sector and Walk parts, and renders those
 * parts back out in display, PAF and sort formats. Every string helper calls TryParse, directly or
 * through Parse. TryParse first undoes sort formatting, then tries the strict shape patterns in a
 * fixed order, or the single loose pattern when weak is set. Parsed instances can be compared part
 * by part, tested against a range written in sort-format terms, or turned into a barcode string
 * with a check character. The static regexes are the only shared state, and they are read-only.
 */
namespace Vellavia.Address.Core
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    [ComVisible(true)]
    public class Postcode
    {
        /// <summary>
        /// Each pattern accepts an outcode alone, an outcode plus sector, or a full postcode,
        /// because the sector and walk groups are nested optionals. First area letters exclude Q, V
        /// and X, and walk letters exclude C, I, K, M, O and V. A walk of one letter matches here,
        /// but TryParse drops it unless told otherwise.
        /// </summary>
        private static readonly Regex ANNAA = new Regex("^(?<area>[A-PR-UWYZ])((?<district>[0-9])\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ANNNAA = new Regex("^(?<area>[A-PR-UWYZ])((?<district>[0-9]{2})\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// A second area letter may be anything except I, J or Z.
        /// </summary>
        private static readonly Regex AANNAA = new Regex("^(?<area>[A-PR-UWYZ][A-HK-Y])((?<district>[0-9])\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex AANNNAA = new Regex("^(?<area>[A-PR-UWYZ][A-HK-Y])((?<district>[0-9]{2})\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ANANAA = new Regex("^(?<area>[A-PR-UWYZ])((?<district>[0-9][A-HJKPSTUW])\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex AANANAA = new Regex("^(?<area>[A-PR-UWYZ][A-HK-Y])((?<district>[0-9][ABEHMNPRV-Y])\\s*((?<sector>[0-9])(?<walk>[ABD-HJLNP-UW-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The special code has to be complete, so only the full form "GIR 0AA" (any case, optional
        /// space) matches.
        /// </summary>
        private static readonly Regex GirobankRegex = new Regex("^(?<area>GI)(?<district>R)\\s*(?<sector>0)(?<walk>AA)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Used only to undo sort formatting: a single-letter area followed by a space, as
        /// ToSortFormat pads it, e.g. "A 01 2BC".
        /// </summary>
        private static readonly Regex SortFormatArea = new Regex("^(?<area>[A-Z]) ", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches a zero-padded one-digit district produced by ToSortFormat, e.g. the "A01" in
        /// "A01 2BC".
        /// </summary>
        private static readonly Regex SortFormatDistrict = new Regex("^(?<area>[A-Z][A-Z]?)0(?<digit>[0-9])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The weak pattern keeps only the overall shape: one or two letters, a digit with an
        /// optional digit or letter, then an optional sector digit and one or two walk letters.
        /// </summary>
        private static readonly Regex WeakPostcode = new Regex("^(?<area>[A-Z][A-Z]?)((?<district>[0-9][0-9A-Z]?)\\s*((?<sector>[0-9])(?<walk>[A-Z]{1,2})?)?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Finds a postcode shape inside free text at word boundaries. Every group after the area
        /// is optional, so any standalone one- or two-letter word also matches.
        /// </summary>
        private static readonly Regex EmbeddedPostcode = new Regex("\\b(?<area>[A-Z][A-Z]?)((?<district>[0-9][0-9A-Z]?)\\s*((?<sector>[0-9])(?<walk>[A-Z]{1,2})?)?)?\\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Order matters because the first match wins. The two-digit-district forms come before the
        /// one-digit forms, so "A12" reads as district "12" rather than district "1" plus sector
        /// "2". IsPossibleMissingSpace and SplitDistrictAndSector cover the other reading.
        /// </summary>
        private static readonly Regex[] Regexes = new Regex[] { ANNNAA, ANNAA, AANNNAA, AANNAA, ANANAA, AANANAA, GirobankRegex };

        private Postcode()
        {
        }

        public static string ConvertPostcodeToDisplayFormat(string postcode)
        {
            return ConvertPostcodeToDisplayFormat(postcode, false);
        }

        public static string ConvertPostcodeToDisplayFormat(string postcode, bool weak)
        {
            bool flag;
            return ConvertPostcodeToDisplayFormat(postcode, weak, out flag);
        }

        public static string ConvertPostcodeToDisplayFormat(string postcode, out bool complete)
        {
            return ConvertPostcodeToDisplayFormat(postcode, false, out complete);
        }

        /// <summary>
        /// Null or empty input is passed back unchanged with complete false. Any other invalid text
        /// throws FormatException from Parse. complete is true only when a walk was kept.
        /// </summary>
        public static string ConvertPostcodeToDisplayFormat(string postcode, bool weak, out bool complete)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                complete = false;
                return postcode;
            }
            Postcode postcode2 = Parse(postcode, weak);
            complete = !string.IsNullOrEmpty(postcode2.Walk);
            return postcode2.ToDisplayFormat();
        }

        public static string ConvertPostcodeToPafFormat(string postcode)
        {
            return ConvertPostcodeToPafFormat(postcode, false);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Invalid text throws FormatException.
        /// </summary>
        public static string ConvertPostcodeToPafFormat(string postcode, bool weak)
        {
            if (!string.IsNullOrEmpty(postcode))
            {
                return Parse(postcode, weak).ToPafFormat();
            }
            return postcode;
        }

        public static string ConvertPostcodeToSortFormat(string postcode)
        {
            return ConvertPostcodeToSortFormat(postcode, false);
        }

        public static string ConvertPostcodeToSortFormat(string postcode, bool weak)
        {
            if (!string.IsNullOrEmpty(postcode))
            {
                return Parse(postcode, weak).ToSortFormat();
            }
            return postcode;
        }

        /// <summary>
        /// Treats the last three characters as the incode and swaps lookalike characters for the
        /// ones valid in each position. Example: "AB1 OCK" becomes sector "0" and walk "GR", giving
        /// "AB1 0GR". Inputs shorter than four characters are returned unchanged, and the outcode
        /// keeps its original case and any spaces.
        /// </summary>
        public static string CorrectMistypedPostcode(string postcode)
        {
            if (postcode.Length < 4)
            {
                return postcode;
            }
            string outcode = postcode.Substring(0, postcode.Length - 3);
            string sector = postcode.Substring(postcode.Length - 3, 1).ToUpper();
            string walk = postcode.Substring(postcode.Length - 2, 2).ToUpper();
            if (outcode.StartsWith("0"))
            {
                outcode = "O" + outcode.Substring(1);
            }
            sector = sector.Replace('I', '1');
            sector = sector.Replace('O', '0');
            // The walk letters mapped from here are exactly those the strict walk pattern rejects:
            // C, I, K, M and V.
            walk = walk.Replace('C', 'G');
            walk = walk.Replace('I', 'L');
            walk = walk.Replace('K', 'R');
            walk = walk.Replace('M', 'N');
            walk = walk.Replace('V', 'U');
            return (outcode + sector + walk);
        }

        /// <summary>
        /// Equality compares upper-cased display text with obj.ToString(). Case therefore does not
        /// matter, and a plain string such as "AB1 2CD" compares equal to the parsed postcode.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((obj != null) && (this.ToString() == obj.ToString()));
        }

        public static Match FindPostcode(string text)
        {
            return EmbeddedPostcode.Match(text);
        }

        /// <summary>
        /// Builds a barcode string of the compact postcode plus delivery-point suffix (default
        /// "9Z") and a check character. Each character adds its 1-based row and column in a 6x6
        /// table, with 6 folded to 0. Example: "W1A1AA9Z" gives row sum 10 and column sum 26, so
        /// the check is table[9%6][25%6] = 'J', and the result is "(W1A1AA9ZJ)". Unparseable input,
        /// or input without a walk, returns an empty string.
        /// </summary>
        public static string GenerateCBC(string postcode, string dps)
        {
            Postcode postcode2;
            if (TryParse(postcode, true, out postcode2) && !string.IsNullOrEmpty(postcode2.Walk))
            {
                string barcodeData = postcode2.ToDisplayFormat().Replace(" ", "");
                if (string.IsNullOrEmpty(dps))
                {
                    barcodeData = barcodeData + "9Z";
                }
                else
                {
                    barcodeData = barcodeData + dps.ToUpper();
                }
                string[] charTable = new string[] { "012345", "6789AB", "CDEFGH", "IJKLMN", "OPQRST", "UVWXYZ" };
                int rowSum = 0;
                int columnSum = 0;
                // Characters found in none of the rows add nothing to either sum.
                for (int i = 0; i < barcodeData.Length; i++)
                {
                    char ch = barcodeData[i];
                    for (int j = 0; j < charTable.Length; j++)
                    {
                        int column = charTable[j].IndexOf(ch);
                        if (column > -1)
                        {
                            rowSum += ((j + 1) % 6);
                            columnSum += ((column + 1) % 6);
                            break;
                        }
                    }
                }
                int checkRow = (rowSum - 1) % 6;
                int checkColumn = (columnSum - 1) % 6;
                char checkChar = charTable[checkRow][checkColumn];
                return ("(" + barcodeData + checkChar.ToString() + ")");
            }
            return "";
        }

        /// <summary>
        /// Hashes the same display text that Equals compares, so equal postcodes hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Copies leading parts while both postcodes agree and stops at the first difference. AB1
        /// 2CD against AB1 3EF gives AB1 with no sector. Areas differing gives an empty Postcode.
        /// </summary>
        public Postcode GetCommonSubPostcode(Postcode postcode)
        {
            Postcode postcode2 = new Postcode();
            if (!string.Equals(this.Area, postcode.Area, StringComparison.OrdinalIgnoreCase))
            {
                return postcode2;
            }
            postcode2.Area = this.Area;
            if (!string.Equals(this.District, postcode.District, StringComparison.OrdinalIgnoreCase))
            {
                return postcode2;
            }
            postcode2.District = this.District;
            if (this.Sector != postcode.Sector)
            {
                return postcode2;
            }
            postcode2.Sector = this.Sector;
            if (!string.Equals(this.Walk, postcode.Walk, StringComparison.OrdinalIgnoreCase))
            {
                return postcode2;
            }
            postcode2.Walk = this.Walk;
            return postcode2;
        }

        /// <summary>
        /// Both areas must be present and equal. From the district onward, a part missing on either
        /// side matches anything, so AB1 is consistent with AB1 2CD, while AB1 and AB2 are not.
        /// </summary>
        public bool IsConsistentWith(Postcode postcode)
        {
            if (string.IsNullOrEmpty(this.Area) || string.IsNullOrEmpty(postcode.Area))
            {
                return false;
            }
            if (!string.Equals(this.Area, postcode.Area, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.District) || string.IsNullOrEmpty(postcode.District))
            {
                return true;
            }
            if (!string.Equals(this.District, postcode.District, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.Sector) || string.IsNullOrEmpty(postcode.Sector))
            {
                return true;
            }
            if (this.Sector != postcode.Sector)
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.Walk) || string.IsNullOrEmpty(postcode.Walk))
            {
                return true;
            }
            return string.Equals(this.Walk, postcode.Walk, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares sort formats by prefix: this postcode's sort text, cut to each bound's length,
        /// must lie between the bounds. Example: range "AB1" has bound "AB01 ", so AB1 2CD ("AB01
        /// 2CD") is inside and AB12 3CD ("AB12 3CD") is not. Zero padding stops AB1 from
        /// prefix-matching AB12. A postcode shorter than a bound is outside.
        /// </summary>
        public bool IsInRange(string range)
        {
            Postcode postcode;
            Postcode postcode2;
            Postcode.ParsePostcodeRange(range, out postcode, out postcode2);
            string str = postcode.ToSortFormat();
            string str2 = postcode2.ToSortFormat();
            string str3 = this.ToSortFormat();
            if ((str3.Length < str.Length) || (str3.Substring(0, str.Length).CompareTo(str) < 0))
            {
                return false;
            }
            if ((str3.Length < str2.Length) || (str3.Substring(0, str2.Length).CompareTo(str2) > 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True for an outcode-only parse with a two-digit district, such as "AB12", which might
        /// really be district "1" with sector "2".
        /// </summary>
        public bool IsPossibleMissingSpace()
        {
            if (!string.IsNullOrEmpty(this.Sector))
            {
                return false;
            }
            return ((this.District != null) && ((this.District.Length == 2) && char.IsDigit(this.District[1])));
        }

        public static bool IsValid(string postcode)
        {
            Postcode postcode2;
            return TryParse(postcode, false, out postcode2);
        }

        public static bool IsValidFull(string postcode)
        {
            Postcode postcode2;
            return (TryParse(postcode, false, out postcode2) && !string.IsNullOrEmpty(postcode2.Walk));
        }

        public static bool IsValidWeak(string postcode)
        {
            Postcode postcode2;
            return TryParse(postcode, true, out postcode2);
        }

        public static bool IsValidWeakFull(string postcode)
        {
            Postcode postcode2;
            return (TryParse(postcode, true, out postcode2) && !string.IsNullOrEmpty(postcode2.Walk));
        }

        /// <summary>
        /// A range without "(" is a single postcode used as both bounds. Otherwise the text inside
        /// "(a-b)" is swapped in between the prefix and the suffix. Example: "AB1 (2-4)" gives
        /// bounds "AB1 2" and "AB1 4". Both bounds are parsed weakly, and bad text throws from
        /// Parse.
        /// </summary>
        public static void ParsePostcodeRange(string range, out Postcode start, out Postcode end)
        {
            int index = range.IndexOf('(');
            if (index == -1)
            {
                start = Parse(range, true);
                end = start;
            }
            else
            {
                int dashIndex = range.IndexOf('-', index);
                int closeIndex = range.IndexOf(')', dashIndex);
                string prefix = range.Substring(0, index);
                string rangeStart = range.Substring(index + 1, dashIndex - index - 1);
                string rangeEnd = range.Substring(dashIndex + 1, closeIndex - dashIndex - 1);
                string suffix = range.Substring(closeIndex + 1);
                start = Parse(prefix + rangeStart + suffix, true);
                end = Parse(prefix + rangeEnd + suffix, true);
            }
        }

        /// <summary>
        /// Empty input throws ArgumentNullException as well as null. Text that does not parse
        /// throws FormatException.
        /// </summary>
        public static Postcode Parse(string postcode, bool weak)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                throw new ArgumentNullException("postcode");
            }
            Postcode parsed = null;
            if (!TryParse(postcode, weak, out parsed))
            {
                throw new FormatException(postcode + " is not a valid postcode");
            }
            return parsed;
        }

        /// <summary>
        /// Reverses ToSortFormat so sort-format text parses like any other input. Example: "A 01
        /// 2BC" becomes "A01 2BC" and then "A1 2BC".
        /// </summary>
        private static string RemoveSortFormatting(string postcode)
        {
            // The sort format of GIR 0AA pads district "R" to "0R", which the generic steps below
            // cannot undo, so it is mapped back directly.
            if (postcode == "GI0R 0AA")
            {
                return "GIR 0AA";
            }
            postcode = SortFormatArea.Replace(postcode, "${area}");
            Match match = SortFormatDistrict.Match(postcode);
            if (match.Success)
            {
                string input = postcode.Substring(match.Length).ToUpper();
                // When exactly two letters follow, the "0" is taken as a real district, so
                // "AB01AB" is left alone and parses as AB0 1AB.
                if ((input.Length != 2) || (((input[0] < 'A') || (input[0] > 'Z')) || ((input[1] < 'A') || (input[1] > 'Z'))))
                {
                    postcode = match.Groups["area"].Value + match.Groups["digit"].Value + input;
                }
            }
            return postcode;
        }

        /// <summary>
        /// Splits the two-digit district into district and sector on a new instance. When that
        /// reading is not possible, the same instance is returned.
        /// </summary>
        public Postcode SplitDistrictAndSector()
        {
            if (!this.IsPossibleMissingSpace())
            {
                return this;
            }
            return new Postcode { Area = this.Area, District = this.District.Substring(0, 1), Sector = this.District.Substring(1, 1) };
        }

        /// <summary>
        /// The space is added as soon as a district exists, so an outcode alone renders with a
        /// trailing space, e.g. "AB1 ". A one-letter walk is padded to two characters.
        /// </summary>
        public string ToDisplayFormat()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.Area);
            if (!string.IsNullOrEmpty(this.District))
            {
                builder.Append(this.District);
                builder.Append(" ");
                if (!string.IsNullOrEmpty(this.Sector))
                {
                    builder.Append(this.Sector);
                    if (!string.IsNullOrEmpty(this.Walk))
                    {
                        builder.Append(this.Walk.PadRight(2, ' '));
                    }
                }
            }
            return builder.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Pads the outcode on the right to four characters and adds no separator otherwise: "A1
        /// 2BC" becomes "A1  2BC" and "AB12 3CD" becomes "AB123CD".
        /// </summary>
        public string ToPafFormat()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.Area);
            if (!string.IsNullOrEmpty(this.District))
            {
                builder.Append(this.District);
                if (builder.Length < 4)
                {
                    builder.Append(' ', 4 - builder.Length);
                }
                if (!string.IsNullOrEmpty(this.Sector))
                {
                    builder.Append(this.Sector);
                    if (!string.IsNullOrEmpty(this.Walk))
                    {
                        builder.Append(this.Walk.PadRight(2, ' '));
                    }
                }
            }
            return builder.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Produces fixed-width text that sorts in postcode order: area padded to two, district
        /// left-padded with zeros to two, then a district letter or a space. Example: W1A 1AA
        /// becomes "W 01A1AA" and AB1 2CD becomes "AB01 2CD".
        /// </summary>
        public string ToSortFormat()
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(this.Area))
            {
                builder.Append(this.Area.PadRight(2, ' '));
                if (!string.IsNullOrEmpty(this.District))
                {
                    string district = this.District;
                    string suffix = " ";
                    if ((district.Length == 2) && !char.IsDigit(district[1]))
                    {
                        suffix = district.Substring(1);
                        district = district.Substring(0, 1);
                    }
                    builder.Append(district.PadLeft(2, '0'));
                    builder.Append(suffix);
                    if (!string.IsNullOrEmpty(this.Sector))
                    {
                        builder.Append(this.Sector);
                        if (!string.IsNullOrEmpty(this.Walk))
                        {
                            builder.Append(this.Walk.PadRight(2, ' '));
                        }
                    }
                }
            }
            return builder.ToString().ToUpperInvariant();
        }

        public override string ToString()
        {
            return this.ToDisplayFormat();
        }

        public static bool TryParse(string postcode, bool weak, out Postcode parsed)
        {
            return TryParse(postcode, weak, false, out parsed);
        }

        /// <summary>
        /// The first pattern to match fills the parts whose groups matched. A walk shorter than two
        /// characters is kept only when allow1CharWalks is set. If nothing matches, one retry runs
        /// with all spaces removed, since the patterns allow whitespace only between district and
        /// sector. The retry cannot recurse again because no spaces remain.
        /// </summary>
        public static bool TryParse(string postcode, bool weak, bool allow1CharWalks, out Postcode parsed)
        {
            parsed = null;
            if (string.IsNullOrEmpty(postcode))
            {
                return false;
            }
            postcode = RemoveSortFormatting(postcode);
            Regex[] regexArray = weak ? new Regex[] { WeakPostcode } : Regexes;
            foreach (Regex regex in regexArray)
            {
                Match match = regex.Match(postcode);
                if (match.Success)
                {
                    parsed = new Postcode();
                    Group group = match.Groups["area"];
                    Group group2 = match.Groups["district"];
                    Group group3 = match.Groups["sector"];
                    Group group4 = match.Groups["walk"];
                    if (group.Success)
                    {
                        parsed.Area = group.Value;
                    }
                    if (group2.Success)
                    {
                        parsed.District = group2.Value;
                    }
                    if (group3.Success)
                    {
                        parsed.Sector = group3.Value;
                    }
                    if (group4.Success && (group4.Length == 2 || allow1CharWalks))
                    {
                        parsed.Walk = group4.Value;
                    }
                    return true;
                }
            }
            string str = postcode.Replace(" ", "");
            if (str != postcode)
            {
                return TryParse(str, weak, out parsed);
            }
            return false;
        }

        public string Area { get; set; }

        public string District { get; set; }

        /// <summary>
        /// Concatenation treats a missing part as empty, so an unparsed instance gives an empty
        /// string.
        /// </summary>
        public string Outcode
        {
            get
            {
                return (this.Area + this.District);
            }
        }

        public string Sector { get; set; }

        public string Walk { get; set; }

        public string Incode
        {
            get
            {
                return (this.Sector + this.Walk);
            }
        }
    }
}
