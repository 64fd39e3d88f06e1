/*
 * Drives the company-information plug-in through Scenario.Run with records supplied as
 * comma-terminated JSON fragments that are concatenated into the records array. The shared
 * VendorServicesFixture supplies the settings spliced into every scenario and the server whose
 * BusinessInformation company list some tests extend. A stage 20 run fills the Target and stores
 * the service report as XML in vellavia_fulldetails. RunBothStages then feeds that filled Target
 * to a stage 40 run, whose created, updated and deleted records are asserted. Tests that add
 * companies to the shared server use distinct numbers, because the list outlives each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
using Vellavia.Crm.CompanyInformation.LeadCaptureWS;
using VendorServices;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // A company record is filled from the BusinessInformation service (the replacement in stubs/VendorServices) in the
    // pre-operation stage of its Create or Update; the post-operation stage of the same plug-in writes its child records
    // from the details the pre-operation stage stored.
    [Collection("VendorServices")]
    public class GetCompanyInformationPluginTests
    {
        /// <summary>
        /// Currencies are matched by ISO code. Dropping these records makes the plug-in fail with
        /// "Missing required currency 'GBP'", as one RefusesWhatItCannotFill case shows.
        /// </summary>
        const string Currencies = """
            { "logicalName": "transactioncurrency", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "isocurrencycode": "GBP" } },
            { "logicalName": "transactioncurrency", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "isocurrencycode": "EUR" } },
            """;

        /// <summary>
        /// Without this configuration record the plug-in fails with "Missing username or password".
        /// </summary>
        const string ApiKey = """{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "ServerAjaxAPIKey", "vellavia_value": "key" } },""";

        /// <summary>
        /// A bare attribute list, without braces, so it can be spliced directly into the Target's
        /// attributes.
        /// </summary>
        const string Uk = """ "vellavia_companynumber": "01234567", "vellavia_country": { "option": 181820000 } """;

        /// <summary>
        /// A stored company sharing the Target's id, so an Update whose Target carries only
        /// vellavia_refreshnow takes its number and country from here. NUMBER and COUNTRY are
        /// replaced per test.
        /// </summary>
        const string Company = """
            { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_companynumber": "NUMBER", "vellavia_country": { "option": COUNTRY } } },
            """;

        /// <summary>
        /// Shared across the "VendorServices" collection; xUnit does not run tests of one
        /// collection in parallel.
        /// </summary>
        readonly VendorServicesFixture fixture;

        public GetCompanyInformationPluginTests(VendorServicesFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds one plug-in run. When target is null, the Target is company a1 with the given
        /// attributes. When target is given, attributes is ignored and that JSON is used as the
        /// Target. The defaults are a Create at stage 20.
        /// </summary>
        HostResult Run(string attributes, string records = Currencies + ApiKey, string message = "Create", int stage = 20, string target = null) => Scenario.Run($$"""
            { "plugin": "Vellavia.Crm.CompanyInformation.GetCompanyInformationPlugin", "message": "{{message}}", "stage": {{stage}}, {{fixture.Settings}},
              "records": [ {{records}} ],
              "inputs": { "Target": {{target ?? $$"""{ "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { {{attributes}} } }"""}} } }
            """);

        /// <summary>Both stages as CRM runs them: the post-operation stage gets the Target the pre-operation stage filled.</summary>
        HostResult RunBothStages(string attributes, string records, string message = "Create")
        {
            // The pre-operation run must succeed, or the second stage would be fed a Target that
            // was never filled.
            var pre = Run(attributes, records, message);
            Assert.Null(pre.Error);
            // Serialises the filled Target back to JSON so it can serve both as the stage 40
            // Target and as a stored record.
            var target = Values.Write(pre.Target).ToString();
            // After a Create the company exists only once the first stage is done, so its filled
            // form is added to the records. On Update, a1 is already among the records passed in.
            // Attributes is null because the target argument replaces it.
            return Run(null, records + (message == "Create" ? target + "," : ""), message, 40, target);
        }

        /// <summary>
        /// Each configuration record ends with a comma, so several calls can be concatenated with
        /// the other fragments.
        /// </summary>
        static string Record(string name, string value) =>
            $$"""{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "{{name}}", "vellavia_value": "{{value}}" } },""";

        [Fact]
        public void CreateFillsAUkCompanyFromTheService()
        {
            // A Create whose Target has only the number and a country option must be completed
            // from the service: name, address, currency, credit figures and the stored XML
            // details.
            var result = Run(Uk);

            Assert.Null(result.Error);
            var company = (Entity)result.Target;
            Assert.Equal("Acme Widgets Limited", company["vellavia_name"]);
            Assert.Equal(new object[] { "Unit 4 Riverside Park", "12 Canal Street", "", "Leeds", "West Yorkshire", "LS1 4AB", "United Kingdom" },
                new[] { "line1", "line2", "line3", "city", "stateorprovince", "postalcode", "country" }.Select(f => company["vellavia_address1_" + f]));
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000c1"), company.GetAttributeValue<EntityReference>("transactioncurrencyid").Id);
            // Credit limit and share capital are Money, so their Value is compared. Rating, CCJ
            // count and employee figure are compared as plain ints.
            Assert.Equal((78, 45000m, 1, 100000m, 40), (company["vellavia_latestcreditrating"], company.GetAttributeValue<Money>("vellavia_latestcreditlimit").Value,
                company["vellavia_numberofccjs"], company.GetAttributeValue<Money>("vellavia_sharecapital").Value, company["vellavia_estimatedemployees"]));
            Assert.Contains("Acme Holdings Limited", company.GetAttributeValue<string>("vellavia_groupstructuredetails"));
            // The XML stored in vellavia_fulldetails must deserialise to the report type and keep
            // both directors.
            Assert.Equal(2, ReadDetails(company).Directors.Length);
            // GetAttributeValue<bool> returns false both for false and for a missing attribute, so
            // this only shows the refresh flag is not left true.
            Assert.False(company.GetAttributeValue<bool>("vellavia_refreshnow"));
        }

        [Fact]
        public void UpdateFillsAnIrishCompanyFromItsStoredNumberAndCountry()
        {
            // The Update Target carries only the refresh flag, so number IE512345 and option
            // 181820001 come from stored record a1. The country record with vellavia_ie true is
            // what permits this lookup; without it the second RefusesWhatItCannotFill case is
            // refused.
            var result = Run("\"vellavia_refreshnow\": true", Currencies + ApiKey + Company.Replace("NUMBER", "IE512345").Replace("COUNTRY", "181820001") +
                """{ "logicalName": "vellavia_companyinformationcountry", "attributes": { "vellavia_ie": true } }""", "Update");

            Assert.Null(result.Error);
            var company = (Entity)result.Target;
            Assert.Equal(("Shamrock Trading Limited", "21 Harcourt Street", "Dublin 2", "Ireland", "IE512345"), (company["vellavia_name"], company["vellavia_address1_line1"],
                company["vellavia_address1_city"], company["vellavia_address1_country"], company["vellavia_companynumber"]));
            // The EUR currency record c2 is chosen instead of GBP c1.
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000c2"), company.GetAttributeValue<EntityReference>("transactioncurrencyid").Id);
        }

        [Fact]
        public void UpdateCopiesTheCompanyToTheLinkedAccounts()
        {
            // Configuration records whose names start with "account" map company or report values
            // onto account fields. Account b1 is linked to a1, so on Update it must receive the
            // mapped name, telephone and CCJ value, plus the company's currency.
            var result = Run("\"vellavia_refreshnow\": true", Currencies + ApiKey + Company.Replace("NUMBER", "01234567").Replace("COUNTRY", "181820000") +
                Record("accountCompanyNameField", "name") + Record("accountvellavia_name", "name") + Record("accountBaseInformation/Telephone", "telephone1") +
                Record("accountCcjSummary/Value", "vellavia_ccjvalue") + """
                { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": {
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } }
                """, "Update");

            Assert.Null(result.Error);
            var account = Assert.Single(result.Changes.Updated, e => e.LogicalName == "account");
            Assert.Equal(("Acme Widgets Limited", "0113 496 0000", 2350.75m), (account["name"], account["telephone1"], account.GetAttributeValue<Money>("vellavia_ccjvalue").Value));
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000c1"), account.GetAttributeValue<EntityReference>("transactioncurrencyid").Id);
        }

        /// <summary>
        /// Cases in order: an unknown country option; IE with no country record; UK explicitly
        /// disallowed by a country record; no GBP currency; no API key record; an unknown number
        /// with no country, reported as UK; and a number the service holds only under UK but asked
        /// for in IE. The Create tests run with no country record, so UK is allowed when that
        /// record is absent while IE is not.
        /// </summary>
        [Theory]
        [InlineData("\"vellavia_country\": { \"option\": 5 }", Currencies + ApiKey, "Unexpected country")]
        [InlineData("\"vellavia_companynumber\": \"IE512345\", \"vellavia_country\": { \"option\": 181820001 }", Currencies + ApiKey, "You are not allowed access to company data for this country")]
        [InlineData(Uk, Currencies + ApiKey + """{ "logicalName": "vellavia_companyinformationcountry", "attributes": { "vellavia_uk": false } }""", "You are not allowed access to company data for this country")]
        [InlineData(Uk, ApiKey, "Missing required currency 'GBP'")]
        [InlineData(Uk, Currencies, "Missing username or password")]
        [InlineData("\"vellavia_companynumber\": \"99999999\"", Currencies + ApiKey, "No company with number '99999999' in UK")]
        [InlineData("\"vellavia_companynumber\": \"01234567\", \"vellavia_country\": { \"option\": 181820001 }", Currencies + ApiKey +
            """{ "logicalName": "vellavia_companyinformationcountry", "attributes": { "vellavia_ie": true } }""", "No company with number '01234567' in IE")]
        public void RefusesWhatItCannotFill(string attributes, string records, string error)
        {
            // Each case is a Create at stage 20, so a refusal must leave no created records
            // behind.
            var result = Run(attributes, records);

            // Contains rather than Equal, because the error text may carry more than the expected
            // message.
            Assert.Contains(error, result.Error);
            Assert.Empty(result.Changes.Created);
        }

        [Theory]
        [InlineData(5000, 0, null)]
        [InlineData(0, 5000, "Details too long to store")]
        public void ReducesDetailsThatAreTooLongToStore(int shareholders, int directors, string error)
        {
            // shareholders are cut to 10 when the details are too long, directors never
            var number = "BIG" + shareholders + "-" + directors;
            // Each name is 200 characters plus an index, so 5000 shareholders add over a million
            // characters to the stored XML. The same applies to 5000 directors.
            var filler = new string('x', 200);
            // The number embeds both counts, so each case adds its own company to the shared
            // server list.
            fixture.Server.BusinessInformation.Companies.Add(new BusinessInformationService.Company
            {
                Country = "UK",
                Report = new Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation
                {
                    BaseInformation = new BaseInformation { Number = number, Name = "Big Limited" },
                    Shareholders = Enumerable.Range(0, shareholders).Select(i => new Shareholder { Name = filler + i }).ToArray(),
                    Directors = Enumerable.Range(0, directors).Select(i => new Director { Name = new Name { Surname = filler + i }, Directorships = new Directorship[0] }).ToArray(),
                    Ratings = new[] { new Rating { Date = new DateTime(2024, 1, 1), Score = 50 } },
                    Limits = new[] { new Limit { Date = new DateTime(2024, 1, 1), MonthlyLimit = 1000 } }
                }
            });

            // Only the number is given, so the lookup runs under UK, matching the added company's
            // country.
            var result = Run($$""" "vellavia_companynumber": "{{number}}" """);

            // Equal rather than Contains: success must give a null error, and the director case
            // must give exactly this message.
            Assert.Equal(error, result.Error);
            if (error == null)
            {
                var details = ReadDetails((Entity)result.Target);
                // Shareholders cut from 5000 to 10 while the single rating survives shows that
                // only the shareholder list is shortened.
                Assert.Equal((10, 1), (details.Shareholders.Length, details.Ratings.Length));
            }
        }

        [Fact]
        public void PostOperationOfACreateWritesTheChildRecords()
        {
            // The "AddDirectors" setting is enabled so that the second stage also flags the
            // directors it writes.
            var result = RunBothStages(Uk, Currencies + ApiKey + Record("AddDirectors", "1"));

            Assert.Null(result.Error);
            // Counts created records per entity name. The list below is ordered by entity name to
            // match OrderBy on the dictionary keys.
            var created = result.Changes.Created.GroupBy(e => e.LogicalName).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(new[] { ("vellavia_creditlimit", 2), ("vellavia_creditrating", 2), ("vellavia_director", 2), ("vellavia_directorship", 3),
                ("vellavia_financialdetails", 2), ("vellavia_imagereport", 2), ("vellavia_mortgage", 2), ("vellavia_previousname", 1),
                ("vellavia_recordofpayment", 1), ("vellavia_shareholder", 2), ("vellavia_statushistory", 2), ("vellavia_tradingaddress", 1) },
                created.OrderBy(c => c.Key).Select(c => (c.Key, c.Value)));
            var director = result.Changes.Created.First(e => e.LogicalName == "vellavia_director");
            Assert.Equal(("Jane Smith", "3 Park Lane", "Roundhay", "LS8 2EX"), (director["vellavia_fullname"], director["vellavia_address1_street1"],
                director["vellavia_address1_street2"], director["vellavia_address1_postalcode"]));
            // With AddDirectors set, both created directors are then updated with
            // vellavia_createcontact true.
            Assert.Equal(2, result.Changes.Updated.Count(e => e.LogicalName == "vellavia_director" && e.GetAttributeValue<bool>("vellavia_createcontact")));

            // The second stage updates the company once with lookups to its latest child records.
            // Latest resolves each lookup to the created record it points at.
            var company = Assert.Single(result.Changes.Updated, e => e.LogicalName == "vellavia_company");
            Entity Latest(string lookup) => result.Changes.Created.Single(e => e.Id == company.GetAttributeValue<EntityReference>(lookup).Id);
            Assert.Equal("2023-01-01 - 2023-12-31", Latest("vellavia_latestfinancialsid")["vellavia_period"]);
            Assert.Equal(45000m, Latest("vellavia_latestcreditlimitid").GetAttributeValue<Money>("vellavia_monthlylimit").Value);
            Assert.Equal(78, Latest("vellavia_latestcreditratingid")["vellavia_rating"]);
            Assert.Equal("Acme Metalwork Limited", Latest("vellavia_latestpreviousnameid")["vellavia_name"]);
        }

        [Fact]
        public void PostOperationWritesADirectorAndATradingAddressThatHaveNoAddress()
        {
            // A director with a name but no address, and a trading address with no fields at all,
            // check that the second stage tolerates missing address data.
            fixture.Server.BusinessInformation.Companies.Add(new BusinessInformationService.Company
            {
                Country = "UK",
                Report = new Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation
                {
                    BaseInformation = new BaseInformation { Number = "NOADDR01", Name = "No Address Limited" },
                    Directors = new[] { new Director { Name = new Name { Forename = "Sam", Surname = "Jones" }, Directorships = new Directorship[0] } },
                    TradingAddresses = new[] { new TradingAddress() }
                }
            });

            var result = RunBothStages(""" "vellavia_companynumber": "NOADDR01" """, Currencies + ApiKey);

            Assert.Null(result.Error);
            var director = Assert.Single(result.Changes.Created, e => e.LogicalName == "vellavia_director");
            // The indexer requires street1 to be present, so the director must carry it explicitly
            // as null, not just leave it out.
            Assert.Equal(("Sam Jones", null), (director["vellavia_fullname"], director["vellavia_address1_street1"]));
            Assert.Single(result.Changes.Created, e => e.LogicalName == "vellavia_tradingaddress");
        }

        [Fact]
        public void PostOperationOfAnUpdateReplacesTheListsAndAddsOnlyNewDatedRecords()
        {
            // A child record linked to company a1. ENTITY, ID and ATTRIBUTES are replaced per row,
            // and the trailing comma lets the rows be joined.
            const string Child = """{ "logicalName": "ENTITY", "id": "ID", "attributes": { ATTRIBUTES, "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } },""";
            // The rows are an old mortgage, a credit rating already stored for one date, an image
            // report already stored under one key, a director matching the report by name and
            // birth date, and a director the report does not contain.
            var records = Currencies + ApiKey + Company.Replace("NUMBER", "01234567").Replace("COUNTRY", "181820000") + string.Join("", new[]
            {
                ("vellavia_mortgage", "00000000-0000-0000-0000-0000000000f1", "\"vellavia_name\": \"Old charge\""),
                ("vellavia_creditrating", "00000000-0000-0000-0000-0000000000f2", "\"vellavia_date\": { \"dateTime\": \"2024-10-01T00:00:00Z\" }"),
                ("vellavia_imagereport", "00000000-0000-0000-0000-0000000000f3", "\"vellavia_imagekey\": \"AA-01234567-2024\""),
                ("vellavia_director", "00000000-0000-0000-0000-0000000000f4", "\"vellavia_fullname\": \"Jane Smith\", \"vellavia_birthdate\": { \"dateTime\": \"1970-04-12T00:00:00Z\" }"),
                ("vellavia_director", "00000000-0000-0000-0000-0000000000f5", "\"vellavia_fullname\": \"Former Director\""),
            }.Select(c => Child.Replace("ENTITY", c.Item1).Replace("ID", c.Item2).Replace("ATTRIBUTES", c.Item3)));

            var result = RunBothStages("\"vellavia_refreshnow\": true", records, "Update");

            Assert.Null(result.Error);
            // Assert.Equal compares sequences in order: the absent director f5 is deleted first,
            // then the old mortgage f1. Stored rating f2 and image report f3 are kept.
            Assert.Equal(new[] { "00000000-0000-0000-0000-0000000000f5", "00000000-0000-0000-0000-0000000000f1" }, result.Changes.Deleted.Select(d => d.Id.ToString()));
            // Mortgages are replaced as a list: the old one is deleted and both from the report
            // are created.
            Assert.Equal(2, result.Changes.Created.Count(e => e.LogicalName == "vellavia_mortgage"));
            // Only one of the report's ratings is created, so a rating whose date is already
            // stored is not written again.
            Assert.Equal(new object[] { 64 }, result.Changes.Created.Where(e => e.LogicalName == "vellavia_creditrating").Select(e => e["vellavia_rating"]));
            // Key AA-01234567-2024 is already stored as f3, so only the other image report is new.
            Assert.Equal(new object[] { "CS01-01234567-2024" }, result.Changes.Created.Where(e => e.LogicalName == "vellavia_imagereport").Select(e => e["vellavia_imagekey"]));
            // The matching director f4 is updated in place, and only the report's other director
            // is created.
            Assert.Contains(result.Changes.Updated, e => e.Id == new Guid("00000000-0000-0000-0000-0000000000f4"));
            Assert.Equal(1, result.Changes.Created.Count(e => e.LogicalName == "vellavia_director"));
            // With the stored rating kept rather than recreated, the company update does not write
            // a latest credit rating lookup.
            Assert.False(Assert.Single(result.Changes.Updated, e => e.LogicalName == "vellavia_company").Contains("vellavia_latestcreditratingid"));
        }

        /// <summary>
        /// Each setting set to "1" must remove a company field, a child entity type, or both, while
        /// the rest of the fill still happens.
        /// </summary>
        [Theory]
        [InlineData("ExcludeCCJ", "vellavia_numberofccjs", null)]
        [InlineData("ExcludeMortgageSummary", "vellavia_outstandingmortgages", null)]
        [InlineData("ExcludeGroupStructure", "vellavia_groupstructuredetails", null)]
        [InlineData("ExcludeEstimated", "vellavia_estimatedemployees", null)]
        [InlineData("ExcludeShareholders", "vellavia_sharecapital", "vellavia_shareholder")]
        [InlineData("ExcludeCreditLimits", "vellavia_latestcreditlimit", "vellavia_creditlimit")]
        [InlineData("ExcludeCreditRatings", "vellavia_latestcreditrating", "vellavia_creditrating")]
        [InlineData("ExcludeImageReports", null, "vellavia_imagereport")]
        [InlineData("ExcludeDirectors", null, "vellavia_director")]
        [InlineData("ExcludeMortgageFull", null, "vellavia_mortgage")]
        [InlineData("ExcludeTradingAddresses", null, "vellavia_tradingaddress")]
        [InlineData("ExcludeFinancials", null, "vellavia_financialdetails")]
        [InlineData("ExcludePreviousNames", null, "vellavia_previousname")]
        [InlineData("ExcludeRecordOfPayments", null, "vellavia_recordofpayment")]
        [InlineData("ExcludeStatusHistory", null, "vellavia_statushistory")]
        public void LeavesOutWhatTheConfigurationExcludes(string setting, string field, string childEntity)
        {
            var result = RunBothStages(Uk, Currencies + ApiKey + Record(setting, "1"));

            Assert.Null(result.Error);
            var company = (Entity)result.Target;
            Assert.Equal("Acme Widgets Limited", company["vellavia_name"]);
            if (field != null)
            {
                Assert.False(company.Contains(field));
            }
            // A full run creates 11 child entity types besides directorships. Directorships are
            // left out of the count so that it does not depend on them; excluding one type leaves
            // 10.
            Assert.Equal(childEntity == null ? 11 : 10, result.Changes.Created.Select(e => e.LogicalName).Where(e => e != "vellavia_directorship").Distinct().Count());
            Assert.DoesNotContain(result.Changes.Created, e => e.LogicalName == childEntity);
        }

        /// <summary>
        /// Deserialises the report XML that the pre-operation stage stores in vellavia_fulldetails.
        /// </summary>
        static Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation ReadDetails(Entity company) =>
            (Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation)new XmlSerializer(typeof(Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation))
                .Deserialize(new StringReader(company.GetAttributeValue<string>("vellavia_fulldetails")));
    }
}
