/*
 * Runs the directorship plug-in on Retrieve over a fixed set of records: a company, a director who
 * belongs to it, and a directorship naming another company number. Each test varies the template
 * through three placeholders. The assertions inspect what was created, the lookup written into the
 * returned BusinessEntity, and the stored update to the directorship.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // Retrieving a directorship links it to the company it names, found or created in the director's company's country.
    public class GetCompanyFromDirectorshipPluginTests
    {
        /// <summary>
        /// COMPANY adds an extra record ahead of the others and must end with a comma. COUNTRY is
        /// appended to company a1's attributes and must start with a comma. LINK goes into the
        /// output entity ahead of the director lookup and must end with a comma. Number 07654321 on
        /// directorship e1 is not held by a1, so a1 never satisfies the lookup itself.
        /// </summary>
        const string Retrieve = """
            { "plugin": "Vellavia.Crm.CompanyInformation.GetCompanyFromDirectorshipPlugin", "message": "Retrieve",
              "records": [ COMPANY
                { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_companynumber": "01234567" COUNTRY } },
                { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": {
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } },
                { "logicalName": "vellavia_directorship", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "vellavia_companynumber": "07654321" } } ],
              "inputs": { "Target": { "logicalName": "vellavia_directorship", "id": "00000000-0000-0000-0000-0000000000e1" } },
              "outputs": { "BusinessEntity": { "logicalName": "vellavia_directorship", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": {
                "vellavia_companynumber": "07654321", "vellavia_companyname": "Other Ltd", LINK
                "vellavia_directorid": { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1" } } } } }
            """;

        /// <summary>
        /// Each argument defaults to empty, which removes its placeholder entirely, so a call such
        /// as Run() gives the base scenario unchanged.
        /// </summary>
        static CrmHost.HostResult Run(string company = "", string country = "", string link = "") =>
            Scenario.Run(Retrieve.Replace("COMPANY", company).Replace("COUNTRY", country).Replace("LINK", link));

        [Fact]
        public void CreatesTheNamedCompanyInTheDirectorsCountryAndLinksTheDirectorship()
        {
            // The director's company a1 gets option 181820001. No record holds 07654321, so the
            // plug-in must create one with that number and a1's country. It must then point the
            // returned directorship at the new record, naming it from vellavia_companyname, and
            // also update the stored directorship.
            var result = Run(country: """, "vellavia_country": { "option": 181820001 }""");

            Assert.Null(result.Error);
            var company = Assert.Single(result.Changes.Created);
            Assert.Equal("07654321", company["vellavia_companynumber"]);
            Assert.Equal(new OptionSetValue(181820001), company["vellavia_country"]);
            var link = ((Entity)result.Outputs["BusinessEntity"]).GetAttributeValue<EntityReference>("vellavia_companyid");
            Assert.Equal((company.Id, "Other Ltd"), (link.Id, link.Name));
            var update = Assert.Single(result.Changes.Updated);
            Assert.Equal(company.Id, update.GetAttributeValue<EntityReference>("vellavia_companyid").Id);
        }

        [Fact]
        public void LinksAnExistingCompanyAndTakesTheUkWhenTheDirectorsCompanyHasNoCountry()
        {
            // Company a2 holds 07654321 under option 181820000 and a1 has no country. Finding a2
            // therefore shows the lookup falls back to that option, so a2 is linked and nothing is
            // created.
            var result = Run(company: """
                { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a2", "attributes": { "vellavia_companynumber": "07654321", "vellavia_country": { "option": 181820000 } } },
                """);

            Assert.Empty(result.Changes.Created);
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000a2"), Assert.Single(result.Changes.Updated).GetAttributeValue<EntityReference>("vellavia_companyid").Id);
        }

        [Fact]
        public void LeavesADirectorshipThatHasItsCompany()
        {
            // The returned directorship already has a vellavia_companyid, so the plug-in must
            // neither create a company nor update anything.
            var result = Run(link: """ "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" },""");

            Assert.Empty(result.Changes.Created.Concat(result.Changes.Updated));
        }
    }
}
