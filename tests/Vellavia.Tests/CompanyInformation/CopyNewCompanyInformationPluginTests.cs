/*
 * Runs CopyNewCompanyInformationPlugin over a JSON scenario against the shared vendor server. Run
 * fills the Link template with the fixture's settings, one configuration record per requested
 * field mapping and, unless asked not to, the XML report built by FullDetails, and passes the
 * result to Scenario.Run. Each test then reads the copied values off the returned target account.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json;
using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
using Vellavia.Crm.CompanyInformation.LeadCaptureWS;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // Linking a record to a company copies the company's fields and report values (vellavia_fulldetails, read through
    // the FieldNameToXPath mappings) into the record's fields named by the configuration; a company without them is
    // refreshed first by GetCompanyInformationPlugin's step, from the BusinessInformation service (stubs/VendorServices).
    [Collection("VendorServices")]
    public class CopyNewCompanyInformationPluginTests
    {
        /// <summary>
        /// Run replaces FIXTURE, SETTINGS and DETAILS before the JSON is parsed. FIXTURE sits among
        /// the top-level members, SETTINGS opens the records list, and DETAILS sits inside the
        /// company's attributes ahead of transactioncurrencyid, so each replacement must be empty
        /// or end with a comma.
        /// </summary>
        const string Link = """
            { "plugin": "Vellavia.Crm.CompanyInformation.CopyNewCompanyInformationPlugin", "message": "Update", "stage": 20, FIXTURE,
              "steps": [ { "message": "Update", "entity": "vellavia_company", "stage": 20, "plugin": "Vellavia.Crm.CompanyInformation.GetCompanyInformationPlugin" } ],
              "records": [ SETTINGS
                { "logicalName": "transactioncurrency", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "isocurrencycode": "GBP" } },
                { "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "ServerAjaxAPIKey", "vellavia_value": "key" } },
                { "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "accountCompanyNameField", "vellavia_value": "name" } },
                { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_name": "Acme Ltd", "vellavia_companynumber": "01234567", DETAILS
                  "transactioncurrencyid": { "logicalName": "transactioncurrency", "id": "00000000-0000-0000-0000-0000000000c1" } } },
                { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_createcontact": true,
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } } ],
              "inputs": { "Target": { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000a2", "attributes": {
                "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } } } }
            """;

        /// <summary>The report as GetCompanyInformationPlugin stores it in vellavia_fulldetails.</summary>
        static string FullDetails()
        {
            // These values are picked for the theory: the fourth address line is Leeds and the
            // first of two ratings is 80. AnnualReturnDate and the Miscellaneous auditors are left
            // unset, so mapping them yields nothing.
            var report = new Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation
            {
                BaseInformation = new BaseInformation
                {
                    Telephone = "0113 496 0000",
                    IncorporationDate = new DateTime(2001, 2, 3),
                    Address = new FormattedAddress { Address = new Vellavia.Crm.CompanyInformation.BusinessInformationWS.Address { Lines = new[] { "1 High St", "", "", "Leeds", "", "LS1 1AA" } } }
                },
                Ratings = new[] { new Rating { Score = 80 }, new Rating { Score = 20 } },
                CcjSummary = new CcjSummary { Value = 1250.5m },
                Financials = new[] { new FinancialDetails
                {
                    Ratios = new Ratios { CurrentRatio = 1.25m },
                    ProfitAndLoss = new ProfitAndLoss { ConsolidatedAccounts = true },
                    Miscellaneous = new Miscellaneous()
                } }
            };
            using (var writer = new StringWriter())
            {
                // XmlSerializer writes the report by its runtime type. Run then escapes the XML
                // with JsonConvert.ToString so that it fits in the template as a JSON string
                // value.
                new XmlSerializer(report.GetType()).Serialize(writer, report);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The fixture is shared through the VendorServices collection, so every test here talks to
        /// the same running server.
        /// </summary>
        readonly VendorServicesFixture fixture;

        public CopyNewCompanyInformationPluginTests(VendorServicesFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Each space-separated source=target pair becomes a configuration record named "account"
        /// plus the source. For example, Ratings/Score=field gives vellavia_name
        /// accountRatings/Score with value field. Pairs are split at single spaces and then at '=',
        /// so neither side may contain a space or an '='.
        /// </summary>
        CrmHost.HostResult Run(string settings, bool details = true) => Scenario.Run(Link.Replace("FIXTURE", fixture.Settings)
            .Replace("SETTINGS", string.Join("", Array.ConvertAll(settings.Split(' '), s => $$"""{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "account{{s.Split('=')[0]}}", "vellavia_value": "{{s.Split('=')[1]}}" } },""")))
            .Replace("DETAILS", details ? "\"vellavia_fulldetails\": " + JsonConvert.ToString(FullDetails()) + "," : ""));

        [Fact]
        public void CopiesTheCompanyFieldsAndReportValuesToTheLinkedAccount()
        {
            var result = Run("vellavia_name=name BaseInformation/Telephone=telephone1 CcjSummary/Value=vellavia_ccjvalue");

            Assert.Null(result.Error);
            var account = (Entity)result.Target;
            // The name comes from the company record, while the telephone and the 1250.5 CCJ value
            // come from the report; the CCJ value arrives as Money.
            Assert.Equal(("Acme Ltd", "0113 496 0000", 1250.5m), (account["name"], account["telephone1"], account.GetAttributeValue<Money>("vellavia_ccjvalue").Value));
            // With a Money value copied, the account also takes the company's currency, c1.
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000c1"), account.GetAttributeValue<EntityReference>("transactioncurrencyid").Id);
            // The director d1 is the only record that the run updates.
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000d1"), Assert.Single(result.Changes.Updated).Id);
        }

        [Fact]
        public void AsksForARefreshOfACompanyWithoutDetails()
        {
            // Without vellavia_fulldetails the values can only come from the refresh step, which
            // is why the expected name differs from the record's "Acme Ltd".
            var result = Run("vellavia_name=name BaseInformation/Telephone=telephone1", details: false);

            Assert.Null(result.Error);
            var account = (Entity)result.Target;
            Assert.Equal(("Acme Widgets Limited", "0113 496 0000"), (account["name"], account["telephone1"]));
        }

        [Theory]
        [InlineData("BaseInformation/Address/Line4", "Leeds")]
        [InlineData("Ratings/Score", 80)]
        [InlineData("BaseInformation/IncorporationDate", "2001-02-03")]
        [InlineData("Financials/Ratios/CurrentRatio", "1.25")]
        [InlineData("Financials/ProfitAndLoss/ConsolidatedAccounts", true)]
        [InlineData("BaseInformation/AnnualReturnDate", null)]
        [InlineData("Financials/Miscellaneous/Auditors", null)]
        public void ReadsEachMappedReportValueAsItsType(string field, object expected)
        {
            var account = (Entity)Run(field + "=field").Target;

            // A report value that is absent leaves the attribute off the account; it is read here
            // as null so that it matches the null cases.
            var value = account.Contains("field") ? account["field"] : null;
            // DateTime and decimal can't be attribute arguments, so these results are turned into
            // invariant strings before being compared with the InlineData value; for example,
            // 1.25m becomes "1.25".
            switch (value)
            {
                case DateTime date:
                    value = date.ToString("yyyy-MM-dd");
                    break;
                case decimal number:
                    value = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
            }
            Assert.Equal(expected, value);
            // None of the mapped values here is Money, and in that case the currency is expected
            // to stay unset, unlike in the first test.
            Assert.False(account.Contains("transactioncurrencyid"));
        }
    }
}
