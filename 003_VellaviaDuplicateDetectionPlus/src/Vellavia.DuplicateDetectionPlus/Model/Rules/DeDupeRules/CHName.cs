/*
 * Rule settings for company names. The constructor sets them to the Default parse options, five
 * combined match flags and IgnoreSpaces false. CompanyNameField.GetCompanyNameField matches these
 * three values as strings, so changing a default changes which config record the rule finds.
 */
using Vellavia.Address.Core;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class CHName : DeDupePlusRule
    {
        public CHName()
        {
            ParseOptions = CompaniesHouseNameParseOptions.Default;
            MatchOptions = CompaniesHouseNameMatchOptions.ScoreAllowBlankLegalTerminator | CompaniesHouseNameMatchOptions.ScoreAllowBlankGenericBusinessTerminator |
                CompaniesHouseNameMatchOptions.ScoreAllowLevenshtein | CompaniesHouseNameMatchOptions.ParseIgnoreContentsOfBrackets | CompaniesHouseNameMatchOptions.EnsureLegalIdentifiersMatch;
            IgnoreSpaces = false;
        }

        public string BaseFieldName { get; set; }

        public string MatchingFieldName { get; set; }

        public CompaniesHouseNameMatchOptions MatchOptions { get; set; }

        public CompaniesHouseNameParseOptions ParseOptions { get; set; }

        public bool IgnoreSpaces { get; set; }
    }
}
