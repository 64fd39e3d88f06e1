/*
 * Turns free-text telephone input into a country, area code, local number, extension and
 * instruction text, and renders these back as text. The main constructor works in a fixed order:
 * it cuts off an extension, splits off alternate numbers, captures instruction words, detects a
 * leading + or 00, and resolves the country by the longest matching dialing code. It then splits
 * area from local with UK length rules, a sorted German area-code list, or the country's own
 * regex. In non-strict mode a failed national parse is retried as an international number.
 * ToString hands the parsed parts to a TelephoneNumberFormatter, or to a country-specific subclass
 * from TypeRegistry when national formatting is asked for. Static helpers clean and classify UK
 * numbers without building an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.International;
using Vellavia.Utilities.Reflection;
using System.IO;

namespace Vellavia.Utilities.Telephone
{
    /// <summary>
    /// Parsed form of one telephone number; the parsed properties are filled in by the constructor
    /// and read back by Equals, GetHashCode and the formatters.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TelephoneNumber : IFormattable
    {
        //If you want to parse local numbers then the default country must be UK, for now...
        const string UKCountryCode = "44";

        /// <summary>
        /// Resolved once from the store by "GB"; ParseAreaLocal compares Country against it by
        /// reference, so UK numbers must get this exact instance.
        /// </summary>
        static readonly CountryDetails UK;

        /// <summary>
        /// Matches any leading characters that are neither digits nor '+', then "+" or "00"; the
        /// end of the match is where the dialing code begins, e.g. "Tel: +33..." matches "Tel: +".
        /// </summary>
        static readonly Regex InternationalRegex;
        /// <summary>
        /// Maps each dialing code to a country; built by CountryCodeStoreToDictionary, so a code
        /// shared by several countries maps to the first one listed.
        /// </summary>
        static readonly IDictionary<string, CountryDetails> DefaultCountryCodes;

        /// <summary>
        /// Loaded from the embedded resource on first use only, one code per line; ParseDEAreaLocal
        /// binary-searches it, so the file must be sorted ascending.
        /// </summary>
        static readonly Lazy<string[]> GermanyAreaCodes;

        static readonly Regex LeaveNumbersRegex;
        static readonly Regex PlusFourFourRegex;
        static readonly Regex ValidFirstNonZeroDigitRegex;
        static readonly Regex ValidRegex;
        static readonly Regex ValidLocalRegex;
        static readonly Regex ForeignRegex;
        static readonly Regex LandlineRegex;
        static readonly Regex MobileRegex;

        static readonly Regex ParseInstructionsRegex;
        static readonly Regex ParseInstructions2Regex;

        //Using this to ensure that we output exactly what we received when using ToString() on garbage
        public string RawTelephoneNumber { get; }

        public string AreaCode { get; set; }
        public string Local { get; set; }
        public string Extension { get; set; }
        public string Instructions { get; set; }
        /// <summary>
        /// Set when area and local cannot be split; ToString then returns RawTelephoneNumber and
        /// Alternates returns nothing.
        /// </summary>
        public bool ParsingError { get; private set; }

        /// <summary>
        /// Stays null when no dialing code could be resolved; Local then holds all the remaining
        /// digits.
        /// </summary>
        public CountryDetails Country { get; set; }
        /// <summary>
        /// The dialing-code digits that matched, e.g. "44"; formatters print it after "+".
        /// </summary>
        public string InternationalDialingCode { get; set; }

        /// <summary>
        /// Kept so that CalculateAlternate can parse alternates against the same default when no
        /// dialing code was found.
        /// </summary>
        internal string DefaultCountryCode { get; set; }
        internal bool StrictParsing { get; set; } = false;
        internal string[] AlternateSeparators { get; set; } = null;
        /// <summary>
        /// Never null once the constructor has run, because ParseAlternates assigns an empty array
        /// first.
        /// </summary>
        internal string[] RawAlternates { get; set; }

        /// <summary>
        /// Builds an alternate by borrowing the leading digits of the primary's national form. For
        /// example, a primary of "01234567890" with alternate "891" gives "01234567" + "891" =
        /// "01234567891". An alternate at least as long as the primary is parsed as it stands.
        /// </summary>
        private TelephoneNumber CalculateAlternate(string alternate)
        {
            //Build the alternate telephone number in the same "style" as it's primary
            var primaryNumber = ToString(TelNoFormatOptions.National);
            // The instruction text has to be read here, because the next step keeps only the
            // number part and loses it.
            var instructions = ParseInstructions(alternate);

            //Remove any instruction text from the number
            alternate = alternate.LeaveNumbers();

            // The alternate is parsed non-strictly, with the same separators and with the
            // primary's dialing code, or its default when no code was found.
            var alt = new TelephoneNumber(
                alternate.Length < primaryNumber.Length ? (primaryNumber.Substring(0, primaryNumber.Length - alternate.Length) + alternate) : alternate,
                (InternationalDialingCode ?? DefaultCountryCode),
                false,
                AlternateSeparators
                );
            alt.Instructions = instructions;

            return alt;
        }

        /// <summary>
        /// Flattens each country into one entry per dialing code and groups by code; First() means
        /// that when two countries list the same code, store order decides the winner.
        /// </summary>
        private static IDictionary<string, CountryDetails> CountryCodeStoreToDictionary(IEnumerable<CountryDetails> store)
        {

            return store.SelectMany(cc => cc.InternationalDialingCode.Select(idc => new { Idc = idc, CountryDetails = cc })).GroupBy(cc => cc.Idc).ToDictionary(
                g => g.Key,
                g => g.First().CountryDetails
                );
        }

        static TelephoneNumber()
        {
            InternationalRegex = new Regex(@"^[^0-9+]*((\+)|(00))", RegexOptions.Compiled);
            DefaultCountryCodes = CountryCodeStoreToDictionary(DefaultCountryDetailsStore.Instance.GetAllCountries());
            // Splitting on both CR and LF with RemoveEmptyEntries accepts either line ending and
            // drops blank lines.
            GermanyAreaCodes = new Lazy<string[]>(() =>
            {
                using (Stream res = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Utilities.Telephone.Resources.DEAreaCodes.txt"))
                using (StreamReader sr = new StreamReader(res))
                    return sr.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            });

            LeaveNumbersRegex = new Regex("[^0-9]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Matches an optional "+" or "00", then "44", then an optional "0"; CleanseForUK swaps
            // it for "0", so "+4402079460000" becomes "02079460000".
            PlusFourFourRegex = new Regex(@"^(\+|00)?440?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            ValidFirstNonZeroDigitRegex = new Regex(@"^[1|2|3|5|7|8|9]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // A leading 0, one allowed second digit and 8 or 9 more digits, giving a total length
            // of 10 or 11.
            ValidRegex = new Regex(@"^0[1|2|3|5|7|8|9][0-9]{8,9}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            ValidLocalRegex = new Regex(@"^0[1-9][0-9]{5,14}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // True when "+" or "00" is followed by a dialing code that does not start with 44,
            // e.g. "+33..." matches but "+44..." does not.
            ForeignRegex = new Regex(@"^[^0-9]*(\+|00)[^0-9]*([^40]|4[^4])", RegexOptions.Compiled);
            LandlineRegex = new Regex(@"^0[1|2]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // "07" followed by one of the listed digits, checked against the cleansed UK form.
            MobileRegex = new Regex(@"^07[12345789]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Captures a keyword such as "work" or "home" together with the non-digit text around
            // it, so "Home phone: 0123" yields "Home phone:".
            ParseInstructionsRegex = new Regex(@"(?<instruct>[^\d]*(work|mobile|direct|home|reception|office|account)[^\d]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Matches a string containing no digits at all.
            ParseInstructions2Regex = new Regex(@"^[^\d]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            UK = DefaultCountryDetailsStore.Instance.CountryFromIso2Code("GB");
        }

        /// <summary>
        /// Parses with UK ("44") as the default country, non-strictly and with no alternate
        /// separators.
        /// </summary>
        public TelephoneNumber(string telephoneNumber)
            : this(telephoneNumber, UKCountryCode)
        {
        }

        public TelephoneNumber(string telephoneNumber, string defaultCountryCode)
            : this(telephoneNumber, defaultCountryCode, false)
        {
        }


        public TelephoneNumber(string telephoneNumber, string defaultCountryCode, bool strictParsing)
            : this(telephoneNumber, defaultCountryCode, strictParsing, null)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for null input; the steps below must run in this order,
        /// because each one hands the remaining text to the next.
        /// </summary>
        public TelephoneNumber(string telephoneNumber, string defaultCountryCode, bool strictParsing, string[] alternateSeparators)
        {
            if (telephoneNumber == null)
            {
                throw new ArgumentNullException(nameof(telephoneNumber));
            }

            RawTelephoneNumber = telephoneNumber;
            DefaultCountryCode = defaultCountryCode;
            StrictParsing = strictParsing;
            AlternateSeparators = alternateSeparators;

            //Grab any extension from the number
            string workNumber = ParseExtension(telephoneNumber);

            //Split the number from any alternates hidden in there
            workNumber = ParseAlternates(workNumber);

            //Break out any instructions
            Instructions = ParseInstructions(workNumber);

            //Examine the remainder of the number string, looking for an Int dialling number
            Match m = InternationalRegex.Match(workNumber);
            // The original input is not used again after this point; only workNumber and this flag
            // go on to the area/local parse.
            bool wasInternational = m.Success;

            if (wasInternational)
            {
                // Everything up to and including the "+" or "00" is dropped, and the rest goes
                // through LeaveNumbers before the dialing-code lookup.
                workNumber = workNumber.Substring(m.Index + m.Length).LeaveNumbers(false);

                // On success this sets Country and InternationalDialingCode. On failure both stay
                // unset, and the digits (dialing code included) end up in Local.
                CountryCodeFromTelNo(workNumber);

                if (Country != null)
                {
                    // Strips the matched dialing code so that only the national part is split into
                    // area and local.
                    workNumber = workNumber.Substring(InternationalDialingCode.Length);
                }
            }
            else
            {
                workNumber = workNumber.LeaveNumbers(false);
                if (defaultCountryCode != null)
                {
                    // The default code is looked up as if it were a number, so the default "44"
                    // resolves straight to UK.
                    CountryCodeFromTelNo(defaultCountryCode);
                }
            }

            if (Country != null)
            {
                ParseAreaLocal(workNumber, wasInternational);
            }
            else
            {
                Local = workNumber;
            }

            // Retry: a national number that failed to parse, or one that begins with the resolved
            // dialing code (e.g. "441234567890" with default "44"), is re-read as if it began with
            // "+". The new result is kept only if it parses without error.
            if (!wasInternational && !strictParsing)
            {
                //If the number didn't seem to be international, but didn't parse then it might well still be international
                //and the long international code might have been missed
                if ((ParsingError || (InternationalDialingCode != null && workNumber.StartsWith(InternationalDialingCode))))
                {
                    //Try with international set
                    //(Because the UK can be fussy)
                    string internationalLeftovers = workNumber.LeaveNumbers(false);
                    //Clear the old country, and then try with the new default
                    if (!CountryCodeFromTelNo(internationalLeftovers))
                    {
                        // When the retry finds no country, Country is cleared, while AreaCode and
                        // Local keep the values from the first parse.
                        Country = null;
                    }
                    // Only countries with a TelephoneAreaLocalRegex are retried; otherwise the
                    // first parse stands.
                    if (Country?.TelephoneAreaLocalRegex != null)
                    {
                        // The first parse's values are saved so they can be restored if the
                        // international reading also fails.
                        string oldAreaCode = this.AreaCode;
                        string oldLocal = this.Local;
                        bool oldError = this.ParsingError;
                        this.AreaCode = null;
                        this.Local = null;
                        this.ParsingError = false;
                        internationalLeftovers = internationalLeftovers.Substring(InternationalDialingCode.Length);
                        ParseAreaLocal(internationalLeftovers, true);
                        if (ParsingError)
                        {
                            //Restore old values if there were errors
                            this.AreaCode = oldAreaCode;
                            this.Local = oldLocal;
                            this.ParsingError = oldError;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds an extension marker and moves the digits after it into Extension. Upper-casing
        /// makes the markers case-insensitive. The marker whose position is largest wins, so in
        /// "01234 567890 ext 12" the "X" of "ext" is at 14, the extension is "12", and "01234
        /// 567890 e" is returned. A marker with no digits after it leaves the input unchanged.
        /// </summary>
        private string ParseExtension(string telephoneNumber)
        {
            //First look for the presence of an addition indicator, such as "ext", etc
            //Note that there are some special cases of instructions that are use words other than ext with clear numbers, such as "4x3 out of hours - 0123456789", so we won't require a space before the ext
            //Only allow "ext" asif it has something that should follow it.
            string tel = telephoneNumber.ToUpperInvariant();
            int start = new[] { "X", "THEN", "OPT", "PRESS" }.Select(t => tel.FastIndexOf(t)).Max();

            if (start != -1)
            {
                string extension = telephoneNumber.Substring(start).LeaveNumbers(false);
                if (!string.IsNullOrEmpty(extension))
                {
                    Extension = extension;

                    return telephoneNumber.Substring(0, start);
                }
            }
            return telephoneNumber;
        }

        /// <summary>
        /// With separators such as "/", "01234 567890 / 891" keeps "01234 567890 " as the number
        /// and stores "891" as a raw alternate. With no split, or with null separators, the input
        /// is returned unchanged.
        /// </summary>
        private string ParseAlternates(string telephoneNumber)
        {
            //Firstly - have a blank array even if there are no alternates
            RawAlternates = new string[] { };

            if (AlternateSeparators == null)
            {
                return telephoneNumber;
            }
            string[] tels = telephoneNumber.Split(AlternateSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (tels.Length > 1)
            {
                telephoneNumber = tels[0];
                //We already have the list of raw alternates (ignoring any blanks), we'll only process that later if we need to
                RawAlternates = tels.Skip(1).Where(alt => !string.IsNullOrEmpty(alt.LeaveNumbers())).ToArray();
            }
            return telephoneNumber;
        }

        /// <summary>
        /// Returns the keyword phrase if there is one; otherwise the whole trimmed input if it has
        /// no digits; otherwise an empty string. The text is not removed from the number here,
        /// since later LeaveNumbers calls discard it.
        /// </summary>
        private string ParseInstructions(string telephoneNumber)
        {
            //Firstly look for any alphabetic sequences that need to be broken out as instructions
            Match m = ParseInstructionsRegex.Match(telephoneNumber);

            if (m.Success)
            {
                return m.Groups["instruct"].Value.Trim();
            }

            m = ParseInstructions2Regex.Match(telephoneNumber);

            if (m.Success)
            {
                //At this point if the number is all text then it can't really be a number
                return telephoneNumber.Trim();
            }

            return "";
        }

        /// <summary>
        /// Each read parses every raw alternate again into new instances, each formatted after the
        /// primary's national digits.
        /// </summary>
        public TelephoneNumber[] Alternates
        {
            get
            {
                // A failed primary parse clears the raw alternates for good, because no reliable
                // prefix exists to borrow digits from.
                if (ParsingError)
                {
                    RawAlternates = new string[] { };
                }
                return RawAlternates.Select(CalculateAlternate).ToArray();
            }
        }

        /// <summary>
        /// Clears ParsingError first, because the retry in the constructor calls this a second
        /// time. It then sends UK to its length rules, Germany to the area-code list, and every
        /// other country to its regex.
        /// </summary>
        private void ParseAreaLocal(string telephoneNumber, bool wasInternational)
        {
            ParsingError = false;
            if (Country == UK)//Use object equality...  Relic of old string based comparison &&&
            {
                ParseUKAreaLocal(telephoneNumber, wasInternational);
            }
            else if (Country?.Iso2 == "DE")
            {
                ParseDEAreaLocal(telephoneNumber);
            }
            else
            {
                // The country's regex must define named groups "area" and "local"; a match that
                // lacks a group gives an empty string for it.
                Match m = Country.TelephoneAreaLocalRegex.Match(telephoneNumber);
                if (m.Success)
                {
                    //If we're strict, and it wasn't international then the number MUST start with the NationalDialingPrefix
                    if (StrictParsing && !wasInternational && !string.IsNullOrEmpty(Country.NationalDialingPrefix) && !telephoneNumber.StartsWith(Country.NationalDialingPrefix))
                    {
                        AreaCode = null;
                        Local = telephoneNumber;
                        ParsingError = true;
                    }
                    else
                    {
                        AreaCode = m.Groups["area"].Value;
                        Local = m.Groups["local"].Value;
                    }
                }
                else
                {
                    AreaCode = null;
                    Local = telephoneNumber;
                    ParsingError = true;
                }
            }

        }

        /// <summary>
        /// Finds the area code as the list entry just at or below the number in sort order, then
        /// checks that it is a prefix. For example, "0301234567" becomes "301234567"; if the list
        /// holds "30" followed by "31", the search lands before "31", steps back to "30", and gives
        /// area "30" and local "1234567".
        /// </summary>
        private void ParseDEAreaLocal(string telephoneNumber)
        {
            //We remove any leading zeroes, because we're going to assume that this number started with +49, regardless
            if (telephoneNumber.StartsWith("0"))
            {
                telephoneNumber = telephoneNumber.Substring(1);
            }

            int foundAreaCodeIndex = Array.BinarySearch(GermanyAreaCodes.Value, telephoneNumber);

            if (foundAreaCodeIndex < 0)
            {
                // A negative result is the bitwise complement of the insertion point; subtracting
                // one selects the entry sorted just before the number, and gives -1 when the
                // number sorts before every entry.
                foundAreaCodeIndex = ~foundAreaCodeIndex - 1;
            }
            if (foundAreaCodeIndex < 0)
            {
                AreaCode = "";
                Local = telephoneNumber;
                ParsingError = true;
                return;
            }
            else
            {
                string foundAreaCode = GermanyAreaCodes.Value[foundAreaCodeIndex];
                if (telephoneNumber.StartsWith(foundAreaCode))
                {
                    AreaCode = foundAreaCode;
                    Local = telephoneNumber.Substring(foundAreaCode.Length);
                    return;
                }
                else
                {
                    AreaCode = "";
                    Local = telephoneNumber;
                    ParsingError = true;
                    return;
                }
            }
        }

        /// <summary>
        /// AreaCode is stored without the leading 0, since formatters add it back through the
        /// country's national prefix. The split is chosen by total length and by the second and
        /// third digits, with the 0 in place. Unmatched lengths or digits set ParsingError.
        /// </summary>
        private void ParseUKAreaLocal(string telephoneNumber, bool wasInternational)
        {
            //Ready if we need to remove the artificial leading 0, we'll need the start of the number without.
            string orig = telephoneNumber;

            //When parsing non-strictly...
            //If we're not strict OR It was marked as an international number, BUT it's not starting with 0, we're assuming we've just thrown away a leading zero)
            if ((!StrictParsing || wasInternational) && !telephoneNumber.StartsWith("0"))
            {
                orig = telephoneNumber;
                telephoneNumber = "0" + telephoneNumber;
            }

            // Reached without a leading 0 only in strict national parsing, or when the input is
            // empty.
            if (string.IsNullOrEmpty(telephoneNumber) || telephoneNumber[0] != '0')
            {
                ParsingError = true;
            }
            else if (telephoneNumber.Length == 10)
            {
                // Ten digits: a second digit of 5 or 8 takes a three-digit area ("0800123456"
                // gives "800" and "123456"); a second digit of 1 takes a four-digit area.
                if ((telephoneNumber[1] == '5' || telephoneNumber[1] == '8'))
                {
                    AreaCode = telephoneNumber.Substring(1, 3);
                    Local = telephoneNumber.Substring(4);
                }
                else if ((telephoneNumber[1] == '1'))
                {
                    AreaCode = telephoneNumber.Substring(1, 4);
                    Local = telephoneNumber.Substring(5);
                }
                else
                {
                    ParsingError = true;
                }
            }
            else if (telephoneNumber.Length == 11)
            {
                // Eleven digits starting "01" with a 1 in third or fourth place take a three-digit
                // area, e.g. "01214960000" gives "121" and "4960000", and "0113..." gives "113".
                if ((telephoneNumber[1] == '1') && ((telephoneNumber[2] == '1') || (telephoneNumber[3] == '1')))
                {
                    AreaCode = telephoneNumber.Substring(1, 3);
                    Local = telephoneNumber.Substring(4);
                }
                else if ((telephoneNumber[1] == '1' || telephoneNumber[1] == '7' || telephoneNumber[1] == '9'))
                {
                    // Other 01, 07 and 09 numbers take four digits: "07700900123" gives "7700" and
                    // "900123".
                    AreaCode = telephoneNumber.Substring(1, 4);
                    Local = telephoneNumber.Substring(5);
                }
                else if ((telephoneNumber[1] == '2'))
                {
                    // A second digit of 2 takes a two-digit area: "02079460000" gives "20" and
                    // "79460000".
                    AreaCode = telephoneNumber.Substring(1, 2);
                    Local = telephoneNumber.Substring(3);
                }
                else if ((telephoneNumber[1] == '3' || telephoneNumber[1] == '8'))
                {
                    AreaCode = telephoneNumber.Substring(1, 3);
                    Local = telephoneNumber.Substring(4);
                }
                else
                {
                    ParsingError = true;
                }
            }
            else
            {
                ParsingError = true;
            }

            // On any failure the area code is dropped and Local is set back to the digits as
            // received, without an added 0.
            if (ParsingError)
            {
                AreaCode = null;
                Local = orig;
            }
        }

        /// <summary>
        /// Sets Country and InternationalDialingCode from the leading digits and returns true, or
        /// returns false and leaves both unchanged. Input that is empty or starts with 0 is
        /// refused. "44" is checked first so that UK resolves to the shared instance.
        /// </summary>
        private bool CountryCodeFromTelNo(string telephoneNumber)
        {
            if (string.IsNullOrEmpty(telephoneNumber))
            {
                return false;
            }
            if (telephoneNumber.StartsWith("0"))
            {
                return false;
            }

            //Check if it's UK
            if (telephoneNumber.StartsWith(UKCountryCode))
            {
                Country = UK;
                InternationalDialingCode = UKCountryCode;
                return true;
            }

            //Start from the longest possible dialling code and work down to the shortest match
            int maxCheckLength = DefaultCountryDetailsStore.Instance.GetAllCountries().SelectMany(cd => cd.InternationalDialingCode).Max(idc => idc.Length);
            string workTelephone = telephoneNumber.Substring(0, Math.Min(maxCheckLength, telephoneNumber.Length));

            while (!string.IsNullOrEmpty(workTelephone))
            {
                if (DefaultCountryCodes.TryGetValue(workTelephone, out CountryDetails thisCountry))
                {
                    Country = thisCountry;
                    InternationalDialingCode = workTelephone;
                    return true;
                }

                if (workTelephone.Length <= 1)
                {
                    break;
                }
                //Take one off and try again
                workTelephone = workTelephone.Substring(0, workTelephone.Length - 1);
            }

            return false;
        }

        /// <summary>
        /// Two numbers are equal when their countries have the same Iso2, or both have none, and
        /// area code, local part and extension all match. Instructions, alternates and the dialing
        /// code are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            TelephoneNumber tel = obj as TelephoneNumber;

            if (tel == null)
            {
                return false;
            }

            if (((tel.Country == null) && (Country == null)) ||
                ((tel.Country != null) && (Country != null) && (tel.Country.Iso2 == Country.Iso2)))
            {
                if ((tel.AreaCode == AreaCode) && (tel.Local == Local))
                {
                    return tel.Extension == Extension;
                }
            }
            return false;
        }

        /// <summary>
        /// XORs the hash codes of whichever of country, area, local and extension are not null; it
        /// returns 0 when all of them are null.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = 0;

            object[] objs = { Country, AreaCode, Local, Extension };

            foreach (var o in objs)
            {
                if (o != null)
                {
                    ret = ret ^ o.GetHashCode();
                }
            }
            return ret;
        }

        /// <summary>
        /// The provider is ignored. The format string is mapped by ParseFormatString, so "if" asks
        /// for international output with national formatting, and an unknown first letter throws
        /// FormatException.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            TelNoFormatOptions options = TelephoneNumberFormatter.ParseFormatString(format);

            return ToString(options);
        }

        public override string ToString()
        {
            return ToString(TelNoFormatOptions.National);
        }

        /// <summary>
        /// An empty Local gives "", and a failed parse gives the raw input, before any formatter is
        /// chosen.
        /// </summary>
        public string ToString(TelNoFormatOptions options)
        {
            if (string.IsNullOrEmpty(Local))
                return "";
            if (ParsingError)
                return RawTelephoneNumber;


            TelNoFormatOptions numberFormatOptions = options & (TelNoFormatOptions.Local | TelNoFormatOptions.National | TelNoFormatOptions.International);
            ICustomFormatter formatter = new TelephoneNumberFormatter();
            // Without UseNationalFormatting the plain base formatter is used. With it, a formatter
            // is looked up in TypeRegistry under the country's Iso3 code, and "E123" is used when
            // the country is null or has none.
            if ((options & TelNoFormatOptions.UseNationalFormatting) != 0)
            {
                if (Country != null && TypeRegistry<TelephoneNumberFormatter>.ContainsType(Country.Iso3))
                {
                    formatter = TypeRegistry<TelephoneNumberFormatter>.CreateInstance(Country.Iso3);
                }
                else
                {
                    formatter = TypeRegistry<TelephoneNumberFormatter>.CreateInstance("E123");
                }
            }
            string format;
            // Only a single layout flag is accepted; no layout flag, or more than one, throws
            // ArgumentOutOfRangeException.
            switch (numberFormatOptions)
            {
                case TelNoFormatOptions.International:
                    format = "i";
                    break;
                case TelNoFormatOptions.National:
                    format = "n";
                    break;
                case TelNoFormatOptions.Local:
                    format = "l";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(options));
            }

            if ((options & TelNoFormatOptions.ExcludeExtension) != 0)
            {
                format += "x";
            }
            // The options go back into a format string because ICustomFormatter takes text; Format
            // parses them again.
            return formatter.Format(format, this, null);
        }

        /// <summary>
        /// With removeExtension set, input is cut at its last 'x' (any case). If at least 8 digits
        /// come before it, those digits are returned, with no '+': "01234567890x12" gives
        /// "01234567890", while "123x45" has only 3 digits before the 'x' and goes on to become
        /// "12345". A '+' is kept only when it is the very first character and removeLeadingPlus is
        /// false.
        /// </summary>
        public static string LeaveNumbers(string telephoneNumber, bool removeExtension, bool removeLeadingPlus)
        {
            if (removeExtension)
            {
                int pos = telephoneNumber.ToLower().LastIndexOf('x');
                if (pos != -1)
                {
                    //Only bother if this string contained an X...
                    string newTel = telephoneNumber.Substring(0, pos);
                    newTel = LeaveNumbersRegex.Replace(newTel, "");
                    //If there was a telephone number before the X then that's our telephone number, otherwise, keep processing it.
                    if (newTel.Length >= 8)
                    {
                        return newTel;
                    }
                }
            }

            bool plus = (!removeLeadingPlus) && telephoneNumber.StartsWith("+");

            telephoneNumber = LeaveNumbersRegex.Replace(telephoneNumber, "");

            if (plus)
            {
                telephoneNumber = '+' + telephoneNumber;
            }

            return telephoneNumber;
        }

        /// <summary>
        /// Reduces input to UK national form: "+44 (0)20 7946 0000" becomes "+4402079460000" and
        /// then "02079460000". A 9- or 10-digit result beginning with an allowed digit gets a
        /// leading 0 added, so "2079460000" becomes "02079460000".
        /// </summary>
        public static string CleanseForUK(string telephoneNumber)
        {
            telephoneNumber = LeaveNumbers(telephoneNumber, true, false);

            telephoneNumber = PlusFourFourRegex.Replace(telephoneNumber, "0");

            if ((telephoneNumber.Length == 9) || (telephoneNumber.Length == 10))
            {
                Match m = ValidFirstNonZeroDigitRegex.Match(telephoneNumber);
                if (m.Success)
                {
                    telephoneNumber = "0" + telephoneNumber;
                }
            }

            return telephoneNumber;
        }

        /// <summary>
        /// nonUK is decided on the digits with '+' kept, because the "+44" rewrite in CleanseForUK
        /// would turn a foreign "+33..." into something that looks national.
        /// </summary>
        public static string CleanseForUK(string telephoneNumber, out bool nonUK)
        {
            //Examine the value prior to any corrections because the corrections will "break" international numbers
            nonUK = ForeignRegex.IsMatch(LeaveNumbers(telephoneNumber, false, false));

            return CleanseForUK(telephoneNumber);
        }


        /// <summary>
        /// With clearIllegal set, a cleansed result shorter than 5 characters is returned as "".
        /// </summary>
        public static string CleanseForUK(string telephoneNumber, out bool nonUK, bool clearIllegal)
        {
            telephoneNumber = CleanseForUK(telephoneNumber, out nonUK);
            //If the caller decides they'd rather not see a number that was rejected earlier, then we'll decline to return it
            if (clearIllegal && telephoneNumber.Length < 5)
            {
                telephoneNumber = "";
            }
            return telephoneNumber;
        }

        /// <summary>
        /// True when the cleansed number begins "01" or "02"; input that cleanses to fewer than 5
        /// characters is cleared first and so always gives false.
        /// </summary>
        public static bool IsUKLandline(string telephoneNumber)
        {
            telephoneNumber = CleanseForUK(telephoneNumber, out _, true);

            return (LandlineRegex.Match(telephoneNumber).Success);
        }

        public static bool IsUKMobile(string telephoneNumber)
        {
            telephoneNumber = CleanseForUK(telephoneNumber, out _, true);

            return (MobileRegex.Match(telephoneNumber).Success);
        }

        /// <summary>
        /// Cleanses without clearIllegal, then requires 10 or 11 digits with a leading 0 and an
        /// allowed second digit.
        /// </summary>
        public static bool IsValidUK(string telephoneNumber)
        {
            telephoneNumber = CleanseForUK(telephoneNumber);

            //*16 is the longest UK number I've ever heard of
            if (telephoneNumber.Length > 16)
            {
                return false;
            }

            Match m = ValidRegex.Match(telephoneNumber);

            return (m.Success);
        }
    }

    /// <summary>
    /// Base formatter that joins the parts with no separators; subclasses override the three layout
    /// methods, and Format decides which layout to call and appends any extension.
    /// </summary>
    class TelephoneNumberFormatter : ICustomFormatter
    {
        /// <summary>
        /// Null or empty becomes "G", the same as "n". The first character picks the layout and is
        /// case-sensitive, so "N" throws. An "f" or "x" anywhere in the string adds national
        /// formatting or drops the extension, e.g. "ix".
        /// </summary>
        internal static TelNoFormatOptions ParseFormatString(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "G";
            }
            char first = format[0];

            TelNoFormatOptions ret;
            switch (first)
            {
                case 'G':
                case 'n':
                    ret = TelNoFormatOptions.National;
                    break;
                case 'i':
                    ret = TelNoFormatOptions.International;
                    break;
                case 'l':
                    ret = TelNoFormatOptions.Local;
                    break;
                default:
                    throw new FormatException("Unsupported telephone number format string " + format);
            }

            if (format.Contains("f"))
            {
                ret |= TelNoFormatOptions.UseNationalFormatting;
            }
            if (format.Contains("x"))
            {
                ret |= TelNoFormatOptions.ExcludeExtension;
            }

            return ret;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            TelNoFormatOptions options = ParseFormatString(format);
            TelNoFormatOptions numberFormatOptions = options & (TelNoFormatOptions.Local | TelNoFormatOptions.National | TelNoFormatOptions.International);

            string ret;

            // A national request with no area code falls back to the local layout, so no national
            // prefix is printed in front of a bare local number.
            if (numberFormatOptions == TelNoFormatOptions.Local || (numberFormatOptions == TelNoFormatOptions.National && string.IsNullOrEmpty(((TelephoneNumber)arg).AreaCode)))
            {
                ret = FormatLocal((TelephoneNumber)arg);
            }
            else if (numberFormatOptions == TelNoFormatOptions.National)
            {
                ret = FormatNational((TelephoneNumber)arg);
            }
            else if (numberFormatOptions == TelNoFormatOptions.International)
            {
                ret = FormatInternational((TelephoneNumber)arg);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(format));
            }

            // The extension is appended as " ext. 12" unless ExcludeExtension is set.
            if (!string.IsNullOrEmpty(((TelephoneNumber)arg).Extension) && ((options & TelNoFormatOptions.ExcludeExtension) == 0))
            {
                ret += " ext. " + ((TelephoneNumber)arg).Extension;
            }

            return ret;
        }

        /// <summary>
        /// Gives "+" + code + area + local, e.g. "+442079460000"; a number with no country comes
        /// back exactly as received.
        /// </summary>
        protected virtual string FormatInternational(TelephoneNumber telno)
        {
            if (telno.Country == null)
            {
                return telno.RawTelephoneNumber;
            }
            return "+" + telno.InternationalDialingCode + telno.AreaCode + telno.Local;
        }

        /// <summary>
        /// With no country, only area and local are joined; otherwise the country's national prefix
        /// comes first.
        /// </summary>
        protected virtual string FormatNational(TelephoneNumber telno)
        {
            return (telno.Country == null) ? telno.AreaCode + telno.Local : telno.Country.NationalDialingPrefix + telno.AreaCode + telno.Local;
        }

        protected virtual string FormatLocal(TelephoneNumber telno)
        {
            return telno.Local;
        }

        /// <summary>
        /// Cuts s into consecutive pieces of the given lengths. Pieces past the end become "" and
        /// the last piece may be short: "12345" with 2,2,2,2 gives "12", "34", "5", "". The
        /// position always advances by the full requested length.
        /// </summary>
        protected string[] SplitString(string s, params int[] lengths)
        {
            string[] ret = new string[lengths.Length];
            int pos = 0;
            for (int l = 0; l < lengths.Length; l++)
            {
                if (pos >= s.Length)
                {
                    ret[l] = "";
                }
                else
                {
                    int useLength = lengths[l];
                    if (pos + useLength > s.Length)
                    {
                        useLength = s.Length - pos;
                    }
                    ret[l] = s.Substring(pos, useLength);
                }
                pos += lengths[l];
            }

            return ret;
        }
    }

    /// <summary>
    /// Spaced layout: international "+44 20 79460000" and national "(020) 79460000", with a
    /// national prefix of "0".
    /// </summary>
    [System.ComponentModel.Description("E123")]
    class E123TelephoneNumberFormatter : TelephoneNumberFormatter
    {
        protected override string FormatInternational(TelephoneNumber telno)
        {
            if (telno.Country == null)
            {
                return telno.RawTelephoneNumber;
            }
            return "+" + telno.InternationalDialingCode + " " + telno.AreaCode + " " + telno.Local;
        }

        protected override string FormatNational(TelephoneNumber telno)
        {
            return (telno.Country == null) ? ('(' + telno.AreaCode + ") " + telno.Local) : ('(' + telno.Country.NationalDialingPrefix + telno.AreaCode + ") " + telno.Local);
        }
    }

    [System.ComponentModel.Description("GBR")]
    class GBRTelephoneNumberFormatter : TelephoneNumberFormatter
    {
        protected override string FormatInternational(TelephoneNumber telno)
        {
            // Reads Country.NationalDialingPrefix, so it needs a resolved country; with a prefix
            // of "0" it gives "+44 (0) 20 7946 0000".
            return "+" + telno.InternationalDialingCode + " (" + telno.Country.NationalDialingPrefix + ") " + telno.AreaCode + " " + FormatLocal(telno);
        }

        protected override string FormatNational(TelephoneNumber telno)
        {
            return telno.Country.NationalDialingPrefix + telno.AreaCode + " " + FormatLocal(telno);
        }

        /// <summary>
        /// Splits Local according to the area code's first digit. With a 1-area and a 7-digit local
        /// it gives 3+4 ("496 0000"), a 2-area gives 4+4 ("7946 0000"), and 3-, 5- and 8-areas give
        /// 3 plus the rest. Anything else is left unsplit.
        /// </summary>
        protected override string FormatLocal(TelephoneNumber telno)
        {
            if (telno.AreaCode == null)
            {
                return telno.Local;
            }
            if (telno.AreaCode.StartsWith("1") && telno.Local.Length == 7)
            {
                return telno.Local.Substring(0, 3) + " " + telno.Local.Substring(3);
            }
            if (telno.AreaCode.StartsWith("2"))
            {
                return telno.Local.Substring(0, 4) + " " + telno.Local.Substring(4);
            }
            if (telno.AreaCode.StartsWith("3"))
            {
                return telno.Local.Substring(0, 3) + " " + telno.Local.Substring(3);
            }
            if (telno.AreaCode.StartsWith("5"))
            {
                return telno.Local.Substring(0, 3) + " " + telno.Local.Substring(3);
            }
            if (telno.AreaCode.StartsWith("8"))
            {
                return telno.Local.Substring(0, 3) + " " + telno.Local.Substring(3);
            }
            return telno.Local;
        }
    }

    /// <summary>
    /// Dash-separated layout. The national form includes the dialing code, as in "1-212-555-0100",
    /// and the international form adds "+" in front of it.
    /// </summary>
    class NANPATelephoneNumberFormatter : TelephoneNumberFormatter
    {
        protected override string FormatInternational(TelephoneNumber telno)
        {
            return '+' + FormatNational(telno);
        }

        protected override string FormatNational(TelephoneNumber telno)
        {
            return telno.InternationalDialingCode + "-" + telno.AreaCode + "-" + FormatLocal(telno);
        }

        protected override string FormatLocal(TelephoneNumber telno)
        {
            // Locals shorter than 3 digits are left as they are; otherwise a dash goes after the
            // third digit: "5550100" gives "555-0100".
            return telno.Local.Length < 3 ? telno.Local : telno.Local.Substring(0, 3) + "-" + telno.Local.Substring(3);
        }
    }

    [System.ComponentModel.Description("USA")]
    class USATelephoneNumberFormatter : NANPATelephoneNumberFormatter
    {
    }

    [System.ComponentModel.Description("CAN")]
    class CANTelephoneNumberFormatter : NANPATelephoneNumberFormatter
    {
        /// <summary>
        /// Area codes in the IsQuebec list use spaces instead of dashes, as in "1 514 555-0100";
        /// all other area codes use the inherited dashed form.
        /// </summary>
        protected override string FormatNational(TelephoneNumber telno)
        {
            if (IsQuebec(telno))
            {
                return telno.InternationalDialingCode + " " + telno.AreaCode + " " + FormatLocal(telno);
            }
            return base.FormatNational(telno);
        }

        bool IsQuebec(TelephoneNumber telno)
        {
            return telno.AreaCode == "418" || telno.AreaCode == "438" || telno.AreaCode == "450" || telno.AreaCode == "514" || telno.AreaCode == "579" || telno.AreaCode == "581" || telno.AreaCode == "819";
        }

    }
    [System.ComponentModel.Description("UMI")]
    class UMITelephoneNumberFormatter : NANPATelephoneNumberFormatter
    {
    }

    [System.ComponentModel.Description("DNK")]
    class DNKTelephoneNumberFormatter : TelephoneNumberFormatter
    {
        protected override string FormatInternational(TelephoneNumber telno)
        {
            return '+' + telno.InternationalDialingCode + ' ' + FormatNational(telno);
        }

        /// <summary>
        /// Ignores the area code and national prefix and prints Local in dash-joined pairs:
        /// "12345678" gives "12-34-56-78". The local layout is the same.
        /// </summary>
        protected override string FormatNational(TelephoneNumber telno)
        {
            return string.Join("-", SplitString(telno.Local, new int[] { 2, 2, 2, 2 }));
        }

        protected override string FormatLocal(TelephoneNumber telno)
        {
            return FormatNational(telno);
        }
    }

    [System.ComponentModel.Description("FRA")]
    class FRATelephoneNumberFormatter : TelephoneNumberFormatter
    {
        /// <summary>
        /// Takes the national form, removes as many leading characters as the national prefix has,
        /// and puts "+code " in front. With prefix "0" and code "33", "01 23 45 67 89" becomes "+33
        /// 1 23 45 67 89".
        /// </summary>
        protected override string FormatInternational(TelephoneNumber telno)
        {
            return '+' + telno.InternationalDialingCode + ' ' + FormatNational(telno).Substring(telno.Country.NationalDialingPrefix.Length);
        }

        /// <summary>
        /// Prefix and area code, then a space and the local part in space-separated pairs: prefix
        /// "0", area "1" and local "23456789" give "01 23 45 67 89".
        /// </summary>
        protected override string FormatNational(TelephoneNumber telno)
        {
            return telno.Country.NationalDialingPrefix + telno.AreaCode + ' ' + string.Join(" ", SplitString(telno.Local, new int[] { 2, 2, 2, 2 }));
        }

        protected override string FormatLocal(TelephoneNumber telno)
        {
            return FormatNational(telno);
        }
    }
}
