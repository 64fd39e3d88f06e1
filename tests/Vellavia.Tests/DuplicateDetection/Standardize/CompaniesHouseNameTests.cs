/*
 * Checks how company names split into a business name, generic identifiers and a legal form, how
 * match options loosen or tighten equality between two parsed names, and that scoring ranks an
 * exact name above a misspelt one.
 */
using Vellavia.Address.Core;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Standardize
{
    public class CompaniesHouseNameTests
    {
        [Theory]
        [InlineData("The Acme Trading Company Limited", "ACME", "TRADING CO", "LIMITEDCOMPANY")]
        [InlineData("Smith & Sons Ltd.", "SMITHANDSON", "", "LIMITEDCOMPANY")]
        [InlineData("Best Coders (UK) plc", "BESTCODER", "UK", "PLC")]
        [InlineData("3M Holdings", "THREEM", "HOLDINGS", "")]
        public void ParsesNameIdentifiersAndLegalForm(string name, string businessName, string identifiers, string legal)
        {
            // Business names come out upper case with the leading article dropped, & spelt AND,
            // plurals cut to the singular and a leading digit spelt out; Company shortens to CO,
            // and both Limited and Ltd. become LIMITEDCOMPANY.
            var parsed = new CompaniesHouseName(name);

            Assert.Equal(businessName, parsed.BusinessName);
            Assert.Equal(identifiers, parsed.GenericBusinessIdentifiers);
            Assert.Equal(legal, parsed.LegalIdentifier);
        }

        [Theory]
        [InlineData("The Acme Trading Company Limited", "ACME TRADING CO LTD", CompaniesHouseNameMatchOptions.None, true)]
        [InlineData("Smith & Sons Ltd", "Smith and Sons Limited", CompaniesHouseNameMatchOptions.None, true)]
        [InlineData("Acme Ltd", "Acme plc", CompaniesHouseNameMatchOptions.None, true)]
        [InlineData("Acme Ltd", "Acme plc", CompaniesHouseNameMatchOptions.EnsureLegalIdentifiersMatch, false)]
        [InlineData("Acme Ltd", "Acme", CompaniesHouseNameMatchOptions.EnsureLegalIdentifiersMatch, false)]
        [InlineData("Acme Ltd", "Acme", CompaniesHouseNameMatchOptions.EnsureLegalIdentifiersMatch | CompaniesHouseNameMatchOptions.ScoreAllowBlankLegalTerminator, true)]
        [InlineData("Acme Widgets", "Acme Widgits", CompaniesHouseNameMatchOptions.None, false)]
        [InlineData("Acme Widgets", "Acme Widgits", CompaniesHouseNameMatchOptions.ScoreAllowLevenshtein, true)]
        [InlineData("Best Coders (UK)", "Best Coders", CompaniesHouseNameMatchOptions.None, false)]
        [InlineData("Best Coders (UK)", "Best Coders", CompaniesHouseNameMatchOptions.ParseIgnoreContentsOfBrackets, true)]
        [InlineData("Acme Trading", "Acme", CompaniesHouseNameMatchOptions.None, false)]
        [InlineData("Acme Trading", "Acme", CompaniesHouseNameMatchOptions.ScoreIgnoreBusinessTerminators, true)]
        [InlineData("Acme Trading", "Acme", CompaniesHouseNameMatchOptions.ScoreAllowBlankGenericBusinessTerminator, true)]
        public void MatchesAsTheOptionsSay(string name1, string name2, CompaniesHouseNameMatchOptions options, bool match)
        {
            // Both names are parsed with the same options. By default legal forms are ignored,
            // while a misspelling, bracketed text or an extra generic word stops a match; each
            // option shown relaxes or tightens one of those checks.
            Assert.Equal(match, new CompaniesHouseName(name1, options).Equals(new CompaniesHouseName(name2, options)));
        }

        [Fact]
        public void ScoresAnExactNameAboveAFuzzyOne()
        {
            // The options are set on the name that does the scoring; the names it is compared with
            // use the defaults.
            var name = new CompaniesHouseName("Acme Widgets Ltd", CompaniesHouseNameMatchOptions.ScoreAllowLevenshtein);

            // A difference in case alone does not lower the score.
            Assert.True(name.GetScore(new CompaniesHouseName("ACME WIDGETS LTD")) > name.GetScore(new CompaniesHouseName("Acme Widgits Ltd")));
        }
    }
}
