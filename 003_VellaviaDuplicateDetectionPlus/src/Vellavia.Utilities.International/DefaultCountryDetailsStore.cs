/*
 * Builds one shared table of countries from a text resource embedded in the assembly, the first
 * time Instance is used. It serves the whole table or one country found by its two-letter code,
 * ignoring case. The array and the dictionary hold the same CountryDetails objects, so both views
 * agree, and each regex is compiled once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Vellavia.Utilities.International
{
    /// <summary>
    /// The countries known to the telephone utilities, read once from the embedded Countries.txt
    /// (tab separated: ISO 2 code, ISO 3 code, international dialling codes separated by commas, national dialling prefix, area/local regex).
    /// </summary>
    [ComVisible(true)]
    public class DefaultCountryDetailsStore
    {
        public static DefaultCountryDetailsStore Instance { get; } = new DefaultCountryDetailsStore();

        private readonly CountryDetails[] _countries;
        private readonly IDictionary<string, CountryDetails> _byIso2;

        private DefaultCountryDetailsStore()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Utilities.International.Resources.Countries.txt"))
            using (var reader = new StreamReader(stream))
            {
                // Splitting on both \r and \n and dropping empty entries accepts CRLF or LF line
                // ends and skips blank lines. A line with fewer than five tab fields throws, and
                // callers then see a TypeInitializationException.
                _countries = reader.ReadToEnd()
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split('\t'))
                    .Select(fields => new CountryDetails
                    {
                        Iso2 = fields[0],
                        Iso3 = fields[1],
                        InternationalDialingCode = fields[2].Split(','),
                        NationalDialingPrefix = fields[3],
                        TelephoneAreaLocalRegex = new Regex(fields[4], RegexOptions.Compiled)
                    })
                    .ToArray();
            }

            // Two rows whose codes differ only in case, such as "GB" and "gb", make ToDictionary
            // throw.
            _byIso2 = _countries.ToDictionary(c => c.Iso2, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<CountryDetails> GetAllCountries()
        {
            return _countries;
        }

        public CountryDetails CountryFromIso2Code(string iso2)
        {
            // Testing for null first makes a null code give null, as an unknown code does, rather
            // than a throw from the dictionary.
            return iso2 != null && _byIso2.TryGetValue(iso2, out var country) ? country : null;
        }
    }
}
