/*
 * Runs the company-lookup workflow activity against one stored company with a fixed number and
 * country option, changing only the Country argument. It checks both outcomes: the activity either
 * returns the stored record or creates and returns a new one.
 */
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // The workflow activity runs through the workflow stand-in: arguments in, the company reference out.
    public class FindCompanyInformationActivityTests
    {
        /// <summary>
        /// COUNTRY is replaced in each test with the option passed as the Country argument. The
        /// stored record holds number 01234567 under option 181820000, so only that option matches
        /// it; any other option leaves no matching record.
        /// </summary>
        const string Find = """
            { "plugin": "Vellavia.Crm.CompanyInformation.FindCompanyInformationActivity", "message": "Create",
              "records": [ { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1",
                "attributes": { "vellavia_companynumber": "01234567", "vellavia_country": { "option": 181820000 } } } ],
              "arguments": { "CompanyNumber": "01234567", "Country": { "option": COUNTRY } } }
            """;

        [Fact]
        public void FindsTheExistingCompany()
        {
            // Number and option both match the stored record, so the output must be that record's
            // reference and nothing may be created.
            var result = Scenario.Run(Find.Replace("COUNTRY", "181820000"));

            Assert.Null(result.Error);
            Assert.Equal(new EntityReference("vellavia_company", new System.Guid("00000000-0000-0000-0000-0000000000a1")), result.Outputs["CompanyInformation"]);
            Assert.Empty(result.Changes.Created);
        }

        [Fact]
        public void CreatesTheCompanyMissingForThatCountry()
        {
            // Only the option differs from the stored record, so the activity must create one
            // record carrying the argument's number and country, and return that new record's
            // reference as the output.
            var result = Scenario.Run(Find.Replace("COUNTRY", "181820001"));

            var created = Assert.Single(result.Changes.Created);
            Assert.Equal(created.ToEntityReference(), result.Outputs["CompanyInformation"]);
            Assert.Equal("01234567", created["vellavia_companynumber"]);
            Assert.Equal(new OptionSetValue(181820001), created["vellavia_country"]);
        }
    }
}
