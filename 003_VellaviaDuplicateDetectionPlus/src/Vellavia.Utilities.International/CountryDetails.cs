using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Vellavia.Utilities.International
{
    [ComVisible(true)]
    public class CountryDetails
    {
        public string Iso2 { get; set; }

        public string Iso3 { get; set; }

        /// <summary>The codes dialled from abroad to reach the country, e.g. "44".</summary>
        public string[] InternationalDialingCode { get; set; }

        /// <summary>The prefix dialled before the area code within the country, e.g. "0".</summary>
        public string NationalDialingPrefix { get; set; }

        /// <summary>Splits a number without its international code into its "area" and "local" groups.</summary>
        public Regex TelephoneAreaLocalRegex { get; set; }
    }
}
