/*
 * Runs the duplicate-detection plugins through the CrmHost scenario runner, one plugin step per
 * test against a shared organisation of metadata, dedupe configurations and records. Run builds
 * each scenario purely by text: it wraps the step and the organisation in braces, splices extra
 * records into the records array and fills in the domain field's exclude flag. The checks that
 * search for duplicates are expected to stop at the licence refusal without updating anything. The
 * URL, global-search set-up and domain steps finish, and their outputs are compared.
 */
using CrmHost;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Dedupe
{
    public class DuplicateDetectionJobsTests
    {
        /// <summary>
        /// Compared with Assert.Equal against the host's reported error, so it must match the
        /// thrown message exactly, trademark sign included.
        /// </summary>
        const string Refusal = "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.";

        /// <summary>
        /// A JSON fragment without outer braces, which Run supplies. Contact c2 and lead e1 share
        /// the duplicate id D1 and c1 has none, which the URL test relies on. EXCLUDETLD stands
        /// unquoted, so the text is not valid JSON until Run replaces it.
        /// </summary>
        const string Organisation = """
            "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "primaryName": "fullname", "objectTypeCode": 2,
                "attributes": { "contactid": "Uniqueidentifier", "fullname": "String", "lastname": "String", "emailaddress1": "String",
                  "vellavia_emaildomain": "String", "vellavia_duplicatedetectedid": "String", "donotemail": "Boolean" } },
              { "logicalName": "lead", "primaryId": "leadid", "primaryName": "fullname", "objectTypeCode": 4,
                "attributes": { "leadid": "Uniqueidentifier", "fullname": "String", "lastname": "String", "parentcontactid": "Lookup", "vellavia_duplicatedetectedid": "String" } } ],
            "records": [
              { "logicalName": "vellavia_dedupeplusconfiguration", "attributes": { "vellavia_baseentitytype": "contact", "vellavia_matchingentitytype": "contact",
                "vellavia_realtimeenabled": true, "vellavia_definition": "{ \"$type\": \"ExactMatch\", \"BaseFieldName\": \"emailaddress1\" }", "statecode": { "option": 0 } } },
              { "logicalName": "vellavia_dedupeplusconfiguration", "attributes": { "vellavia_baseentitytype": "lead", "vellavia_matchingentitytype": "contact",
                "vellavia_realtimeenabled": true, "vellavia_definition": "{ \"$type\": \"ExactMatch\", \"BaseFieldName\": \"lastname\", \"MatchingFieldName\": \"lastname\" }", "statecode": { "option": 0 } } },
              { "logicalName": "vellavia_dedupeplusconfiguration", "attributes": { "vellavia_baseentitytype": "lead", "vellavia_matchingentitytype": "lead",
                "vellavia_definition": "{ \"$type\": \"ExactMatch\", \"BaseFieldName\": \"parentcontactid:contact.lastname\" }", "statecode": { "option": 0 } } },
              { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "fullname": "Jo Smith", "lastname": "Smith" } },
              { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "fullname": "Jon Smith", "lastname": "Smith", "vellavia_duplicatedetectedid": "D1" } },
              { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "fullname": "J Smith", "lastname": "Smith", "vellavia_duplicatedetectedid": "D1" } },
              { "logicalName": "vellavia_domainfield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "emailaddress1",
                "vellavia_standardizedattributename": "vellavia_emaildomain", "vellavia_excludetld": EXCLUDETLD, "statecode": { "option": 0 }, "statuscode": { "option": 1 } } } ]
            """;

        // A global configuration would send the licence check to the vendor's licence server.
        const string GlobalConfiguration = """
            { "logicalName": "vellavia_globaldedupeconfiguration", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": {
              "vellavia_globalsearchformat": "[ { \"Name\": \"surname\", \"MapsTo\": { \"contact\": [ \"lastname\" ] } } ]" } },
            """;

        /// <summary>
        /// Extra records go straight after the records array's opening bracket, so a non-empty
        /// value must end with a comma, as GlobalConfiguration does. The default empty string
        /// leaves the array as it is. excludeTld is pasted in as raw JSON, so passing "true" gives
        /// the domain field a boolean rather than a string.
        /// </summary>
        static HostResult Run(string step, string excludeTld = "false", string records = "") =>
            Scenario.Run("{ " + step + ", " + Organisation.Replace("\"records\": [", "\"records\": [ " + records).Replace("EXCLUDETLD", excludeTld) + " }");

        /// <summary>
        /// Two entry points to the same check: an existing contact asking for its duplicates, and
        /// an unsaved lead (empty id) asking for a global search.
        /// </summary>
        [Theory]
        [InlineData("""{ "BaseEntityName": "contact", "BaseEntityId": "00000000-0000-0000-0000-0000000000c1", "DirtyFields": "{\"lastname\":\"Smith\"}", "IncludeDuplicates": true }""")]
        [InlineData("""{ "BaseEntityName": "lead", "BaseEntityId": "", "DirtyFields": "{\"lastname\":\"Smith\"}", "GlobalSearch": true }""")]
        public void CheckForDuplicateRecordsEndsAtTheLicenceRefusal(string inputs)
        {
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction", "message": "vellavia_CheckForDuplicateRecords", "inputs": INPUTS
                """.Replace("INPUTS", inputs));

            Assert.Equal(Refusal, result.Error);
            // The refusal must come before any duplicate id is stamped on a record.
            Assert.Empty(result.Changes.Updated);
        }

        /// <summary>
        /// With importsequencenumber on the target, the pre-operation create runs the check and is
        /// refused; without it, the plugin finishes with no error.
        /// </summary>
        [Theory]
        [InlineData(""", "importsequencenumber": 1""", Refusal)]
        [InlineData("", null)]
        public void CreateChecksForDuplicatesOnlyDuringAnImport(string import, string error)
        {
            // IMPORT sits right after the lastname value inside the attributes object, so the
            // extra attribute text starts with its own comma.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction", "message": "Create", "stage": 20,
                "inputs": { "Target": { "logicalName": "contact", "attributes": { "lastname": "Smith"IMPORT } } }
                """.Replace("IMPORT", import));

            Assert.Equal(error, result.Error);
            Assert.False(((Entity)result.Target).Contains("vellavia_duplicatedetectedid"));
        }

        [Fact]
        public void PerformGlobalSearchSendsCheckForDuplicateRecordsWhichEndsAtTheLicenceRefusal()
        {
            // The actions map tells the host which plugin handles the check message sent from
            // inside the global search, so the inner refusal surfaces as this step's error.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.PerformGlobalSearchAction", "message": "vellavia_PerformGlobalSearch",
                "actions": { "vellavia_CheckForDuplicateRecords": "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction" },
                "inputs": { "LogicalName": "contact", "DirtyFields": "{\"surname\":\"Smith\"}",
                  "FieldMappings": "[ { \"Name\": \"surname\", \"MapsTo\": { \"contact\": [ \"lastname\" ] } } ]" }
                """);

            Assert.Equal(Refusal, result.Error);
        }

        [Fact]
        public void InitializeGlobalSearchListsTheMappingsAndTheRuleFieldsLeftUnmapped()
        {
            // The same action runs twice against the global configuration: ConfigForm true returns
            // the form's data, false the metadata for the search itself.
            var config = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.InitializeGlobalSearchAction", "message": "vellavia_InitializeGlobalSearch", "inputs": { "ConfigForm": true }
                """, records: GlobalConfiguration);
            var search = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.InitializeGlobalSearchAction", "message": "vellavia_InitializeGlobalSearch", "inputs": { "ConfigForm": false }
                """, records: GlobalConfiguration);

            var form = JObject.Parse((string)config.Outputs["JsonResponse"]);
            Assert.Equal("00000000-0000-0000-0000-0000000000a1", (string)form["GlobalId"]);
            // Only the contact rule's emailaddress1 is expected as unmapped; lastname is covered
            // by the surname mapping in the global search format.
            Assert.Equal("""[{"EntityName":"contact","AttributeNames":["emailaddress1"]}]""", form["UnmappedFields"].ToString(Newtonsoft.Json.Formatting.None));
            var metadata = JObject.Parse((string)search.Outputs["JsonResponse"]);
            // The lead mapping carries the lookup path from the lead-to-lead rule unchanged.
            Assert.Equal("parentcontactid:contact.lastname", (string)metadata["FieldMapping"][0]["MapsTo"]["lead"][0]);
            Assert.Equal(new[] { "contact", "lead" }, metadata["EntityTypes"].ToObject<string[]>());
        }

        /// <summary>
        /// For a contact, the given id c1 is followed by c2, the contact holding D1. For a lead
        /// with an empty id, Guid.Empty comes first, then e1, the lead holding D1; c2 moves to the
        /// secondary lists because it is of another entity type.
        /// </summary>
        [Theory]
        [InlineData("contact", "00000000-0000-0000-0000-0000000000c1",
            "logicalName=contact&ids=00000000-0000-0000-0000-0000000000c1,00000000-0000-0000-0000-0000000000c2")]
        [InlineData("lead", "",
            "logicalName=lead&ids=00000000-0000-0000-0000-000000000000,00000000-0000-0000-0000-0000000000e1&secondaryLogicalName=contact&secondaryIds=00000000-0000-0000-0000-0000000000c2")]
        public void GetPotentialDuplicateUrlListsTheRecordsOfTheDuplicateGroup(string entityType, string entityId, string url)
        {
            // The keys are spelt EntityId and DuplicateId, so the case-sensitive replacement of ID
            // touches only its placeholder.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.GetPotentialDuplicateUrlAction", "message": "vellavia_GetPotentialDuplicateUrl",
                "inputs": { "EntityType": "TYPE", "EntityId": "ID", "DuplicateId": "D1" }
                """.Replace("TYPE", entityType).Replace("ID", entityId));

            Assert.Null(result.Error);
            Assert.Equal(url, result.Outputs["FormattedUrl"]);
        }

        [Theory]
        [InlineData("Create", "Jo.Smith@Acme.CO.UK", "false", "acme.co.uk")]
        [InlineData("Update", "jo@www.acme.com", "true", "acme")]
        [InlineData("Update", null, "false", null)]
        public void StandardizeDomainsWritesTheDomainOfTheEmail(string message, string email, string excludeTld, string domain)
        {
            // JsonConvert.ToString quotes and escapes the email, and a null email becomes a bare
            // JSON null.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.StandardizeDomainsPlugin", "message": "MESSAGE", "stage": 20,
                "inputs": { "Target": { "logicalName": "contact", "attributes": { "emailaddress1": EMAIL } } }
                """.Replace("MESSAGE", message).Replace("EMAIL", email == null ? "null" : Newtonsoft.Json.JsonConvert.ToString(email)), excludeTld);

            Assert.Null(result.Error);
            // At stage 20 the domain is written onto the target itself, so it is read back from
            // result.Target.
            Assert.Equal(domain, ((Entity)result.Target)["vellavia_emaildomain"]);
        }
    }
}
