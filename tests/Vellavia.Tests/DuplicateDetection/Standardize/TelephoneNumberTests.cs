/*
 * Checks how telephone numbers are parsed into country, area code and local number under a default
 * country and a strict flag, how numbers that do not parse are rejected, formatting under option
 * flags, equality on the parsed parts, and UK number classification.
 */
using Vellavia.Utilities.International;
using Vellavia.Utilities.Telephone;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Standardize
{
    public class TelephoneNumberTests
    {
        [Theory]
        [InlineData("01234 567890", "44", false, "GB", "1234", "567890")]
        [InlineData("1234 567890", "44", false, "GB", "1234", "567890")]
        [InlineData("020 7946 0018", "44", true, "GB", "20", "79460018")]
        [InlineData("07700 900123", "44", true, "GB", "7700", "900123")]
        [InlineData("+44 (0)1234 567890", null, true, "GB", "1234", "567890")]
        [InlineData("+1 (212) 555-0100", "44", true, "US", "212", "5550100")]
        [InlineData("0033 1 23 45 67 89", "44", true, "FR", "1", "23456789")]
        [InlineData("01 23 45 67 89", "33", true, "FR", "1", "23456789")]
        [InlineData("+49 30 1234567", "44", true, "DE", "30", "1234567")]
        public void ParsesCountryAreaAndLocalNumber(string input, string defaultCountry, bool strict, string iso2, string area, string local)
        {
            // The default country applies only when there is no + or 00 international prefix, and
            // with +44 (0) the bracketed trunk zero is dropped.
            var telephone = new TelephoneNumber(input, defaultCountry, strict);

            Assert.False(telephone.ParsingError);
            Assert.Equal(iso2, telephone.Country.Iso2);
            Assert.Equal(area, telephone.AreaCode);
            Assert.Equal(local, telephone.Local);
        }

        [Theory]
        [InlineData("1234 567890", true)]
        [InlineData("12345", false)]
        [InlineData("0123 456", false)]
        public void ReportsANumberThatDoesNotParseAndKeepsItAsGiven(string input, bool strict)
        {
            // Strict mode refuses a national number without its leading 0, and even lenient mode
            // refuses numbers too short; ToString then returns the input unchanged.
            var telephone = new TelephoneNumber(input, "44", strict);

            Assert.True(telephone.ParsingError);
            Assert.Equal(input, telephone.ToString(TelNoFormatOptions.International));
        }

        [Theory]
        [InlineData("01234 567890", TelNoFormatOptions.National, "01234567890")]
        [InlineData("01234 567890", TelNoFormatOptions.International, "+441234567890")]
        [InlineData("01234 567890", TelNoFormatOptions.Local, "567890")]
        [InlineData("01234 567890", TelNoFormatOptions.National | TelNoFormatOptions.UseNationalFormatting, "01234 567890")]
        [InlineData("020 7946 0018", TelNoFormatOptions.International | TelNoFormatOptions.UseNationalFormatting, "+44 (0) 20 7946 0018")]
        [InlineData("+1 212 555 0100", TelNoFormatOptions.National | TelNoFormatOptions.UseNationalFormatting, "1-212-555-0100")]
        [InlineData("+353 1 2345678", TelNoFormatOptions.International | TelNoFormatOptions.UseNationalFormatting, "+353 1 2345678")]
        [InlineData("01234 567890 ext 22", TelNoFormatOptions.National, "01234567890 ext. 22")]
        [InlineData("01234 567890 ext 22", TelNoFormatOptions.National | TelNoFormatOptions.ExcludeExtension, "01234567890")]
        public void FormatsAsAsked(string input, TelNoFormatOptions options, string expected)
        {
            // National omits spaces unless UseNationalFormatting adds the country's own layout,
            // such as the (0) in a UK international number or dashes for a US one; an extension is
            // kept as ext. unless ExcludeExtension is set.
            Assert.Equal(expected, new TelephoneNumber(input, "44").ToString(options));
        }

        [Fact]
        public void EqualsComparesTheParsedNumberNotItsSpelling()
        {
            // With no default country given, the national number is still read as UK, so it equals
            // the international spelling.
            var telephone = new TelephoneNumber("01234 567890");

            Assert.True(telephone.Equals(new TelephoneNumber("+44 1234 567 890")));
            Assert.False(telephone.Equals(new TelephoneNumber("01234 567891")));
            Assert.False(telephone.Equals(null));
        }

        [Theory]
        [InlineData("07700 900123", true, false)]
        [InlineData("+44 1234 567890", false, true)]
        [InlineData("0800 123 4567", false, false)]
        public void ClassifiesUKNumbers(string input, bool mobile, bool landline)
        {
            // Every row is a valid UK number, and 0800 counts as neither mobile nor landline.
            Assert.True(TelephoneNumber.IsValidUK(input));
            Assert.Equal(mobile, TelephoneNumber.IsUKMobile(input));
            Assert.Equal(landline, TelephoneNumber.IsUKLandline(input));
        }
    }
}
