/*
 * Runs CreateContactsPlugin over a JSON scenario in which director d1 of company a1 is updated,
 * with account a2 linked to that company. Run puts the test's extra records at the start of the
 * records list and sets the target's vellavia_createcontact, and the tests inspect the records the
 * run created.
 */
using System;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // A director marked vellavia_createcontact becomes a contact of each account linked to the director's company.
    public class CreateContactsPluginTests
    {
        /// <summary>
        /// RECORDS must be empty or end with a comma, since the fixed records follow it. CREATE
        /// becomes the JSON literal true or false.
        /// </summary>
        const string Director = """
            { "plugin": "Vellavia.Crm.CompanyInformation.CreateContactsPlugin", "message": "Update",
              "records": [ RECORDS
                { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_name": "Acme Ltd" } },
                { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000a2", "attributes": {
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } },
                { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": {
                  "vellavia_salutation": "Dr", "vellavia_firstname": "Ann", "vellavia_lastname": "Smith", "vellavia_address1_city": "Leeds",
                  "vellavia_birthdate": { "dateTime": "1970-05-04T00:00:00Z" },
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } } ],
              "inputs": { "Target": { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_createcontact": CREATE } } } }
            """;

        /// <summary>
        /// Maps the company name to the account's name field; the theory shows that exactly one
        /// such record is needed.
        /// </summary>
        const string Mapping = """{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "accountCompanyNameField", "vellavia_value": "name" } },""";

        static CrmHost.HostResult Run(string records, bool create = true) =>
            Scenario.Run(Director.Replace("RECORDS", records).Replace("CREATE", create ? "true" : "false"));

        [Fact]
        public void MakesTheUpdatedDirectorAContactOfTheCompanysAccount()
        {
            // The directorship supplies the contact's job title, Secretary.
            var result = Run(Mapping + """
                { "logicalName": "vellavia_directorship", "attributes": { "vellavia_function": "Secretary", "vellavia_companyname": "Acme Ltd",
                  "vellavia_directorid": { "logicalName": "vellavia_director", "id": "00000000-0000-0000-0000-0000000000d1" } } },
                """);

            Assert.Null(result.Error);
            var contact = Assert.Single(result.Changes.Created);
            // The contact is placed under the linked account a2, and the director's salutation,
            // names, city and birth date are copied to the contact's fields.
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000a2"), contact.GetAttributeValue<EntityReference>("parentcustomerid").Id);
            Assert.Equal(("Dr", "Ann", "Smith", "Leeds", "Secretary"), (contact["salutation"], contact["firstname"], contact["lastname"], contact["address1_city"], contact["jobtitle"]));
            Assert.Equal(new DateTime(1970, 5, 4), contact.GetAttributeValue<DateTime>("birthdate"));
            Assert.True(contact.GetAttributeValue<bool>("vellavia_createdfromdirector"));
        }

        [Fact]
        public void CallsADirectorWithoutDirectorshipDirectorAndLeavesOutTheBirthdayWhenConfigured()
        {
            // With no directorship record the job title falls back to "Director", and
            // IncludeDirectorBirthday set to false leaves birthdate off the contact.
            var result = Run(Mapping + """{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "IncludeDirectorBirthday", "vellavia_value": "false" } },""");

            var contact = Assert.Single(result.Changes.Created);
            Assert.Equal("Director", contact["jobtitle"]);
            Assert.False(contact.Contains("birthdate"));
        }

        /// <summary>
        /// The cases, in order: the director is not marked for a contact; there is no account
        /// mapping; there are two mappings; a contact named Ann Smith already sits under account
        /// a2. None of these cases creates a contact or fails.
        /// </summary>
        [Theory]
        [InlineData(Mapping, false)]
        [InlineData("", true)]
        [InlineData(Mapping + Mapping, true)]
        [InlineData(Mapping + """{ "logicalName": "contact", "attributes": { "firstname": "Ann", "lastname": "Smith", "parentcustomerid": { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000a2" } } },""", true)]
        public void MakesNoContactUnlessAskedWithOneAccountMappingAndNoSuchContact(string records, bool create)
        {
            var result = Run(records, create);

            Assert.Null(result.Error);
            Assert.Empty(result.Changes.Created);
        }
    }
}
