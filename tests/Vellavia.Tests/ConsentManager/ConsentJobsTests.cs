/*
 * Tests the consent plug-ins and action by feeding Scenario.Run records that combine opt-ins with
 * shared people and consentables, then asserting the records changed. The consentables each clear
 * one do-not flag: Newsletter allows email and Calls allows phone, and all other flags are set on
 * both. A person's flags are recalculated from the consentables they are opted in to. Qualifying a
 * lead moves its consents and opt-ins to the created contact, and merging leads keeps the newer
 * opt-in per consentable.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace Vellavia.Tests.ConsentManager
{
    public class ConsentJobsTests
    {
        /// <summary>
        /// Lead d1 is active (state 0). Each consentable sets every do-not flag except one, so
        /// opting in to it clears only that flag.
        /// </summary>
        const string Records = """
            { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "fullname": "Ann Smith" } },
            { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "fullname": "Ann Smith", "statecode": { "option": 0 } } },
            { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "vellavia_name": "Newsletter",
              "vellavia_donotbulkemail": true, "vellavia_donotbulkpostalmail": true, "vellavia_donotemail": false, "vellavia_donotfax": true,
              "vellavia_donotphone": true, "vellavia_donotpostalmail": true } },
            { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b2", "attributes": { "vellavia_name": "Calls",
              "vellavia_donotbulkemail": true, "vellavia_donotbulkpostalmail": true, "vellavia_donotemail": true, "vellavia_donotfax": true,
              "vellavia_donotphone": false, "vellavia_donotpostalmail": true } }
            """;

        /// <summary>
        /// Builds an opt-in fragment whose lookup field is named after the person type, for example
        /// vellavia_contactid or vellavia_leadid. All opt-ins share consent a9, and createdon
        /// orders competing opt-ins. The trailing comma lets fragments be placed before Records.
        /// </summary>
        static string OptIn(string person, string personId, string consentable, bool optIn, string createdOn) => $$"""
            { "logicalName": "vellavia_optinout", "attributes": { "vellavia_{{person}}id": { "logicalName": "{{person}}", "id": "{{personId}}" },
              "vellavia_consentableid": { "logicalName": "vellavia_consentable", "id": "{{consentable}}" }, "vellavia_optin": {{(optIn ? "true" : "false")}},
              "vellavia_consentid": { "logicalName": "vellavia_consent", "id": "00000000-0000-0000-0000-0000000000a9" },
              "createdon": { "dateTime": "{{createdOn}}" } } },
            """;

        [Fact]
        public void RecalculateConsentActionAllowsWhatTheOptedInConsentablesAllow()
        {
            // Contact c1 is opted in to Newsletter and out of Calls, so only email should become
            // allowed.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.RecalculateConsentAction", "message": "vellavia_RecalculateConsent",
                  "records": [ {{OptIn("contact", "00000000-0000-0000-0000-0000000000c1", "00000000-0000-0000-0000-0000000000b1", true, "2020-01-01")}}
                    {{OptIn("contact", "00000000-0000-0000-0000-0000000000c1", "00000000-0000-0000-0000-0000000000b2", false, "2020-01-01")}}
                    {{Records}} ],
                  "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } } }
                """);

            Assert.Null(result.Error);
            // The only update is to the contact: email is cleared because of the Newsletter
            // opt-in, while phone stays blocked because Calls is opted out.
            var contact = Assert.Single(result.Changes.Updated);
            Assert.False((bool)contact["donotemail"]);
            Assert.True((bool)contact["donotphone"]);
            Assert.True((bool)contact["donotbulkpostalmail"]);
        }

        [Theory]
        [InlineData(0, null)]
        [InlineData(1, "You cannot create or withdraw consent for an inactive lead")]
        public void ValidCreationOfConsentRefusesAnInactiveLead(int leadState, string error)
        {
            // A consent naming lead d1 is refused at stage 20 when the lead's state is 1, and
            // passes with a null error when the lead is active.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.ValidCreationOfConsentPlugin", "message": "Create", "stage": 20,
                  "records": [ { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "statecode": { "option": {{leadState}} } } } ],
                  "inputs": { "Target": { "logicalName": "vellavia_consent", "attributes": {
                    "vellavia_consentedlead": { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1" } } } } }
                """);

            Assert.Equal(error, result.Error);
        }

        [Fact]
        public void QualifyLeadMovesTheLeadsConsentsAndOptInsToTheCreatedContact()
        {
            // The QualifyLead outputs name contact c1 as created, which supplies the target for
            // the lead's consent a1 and its Newsletter opt-in.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.RecalculateConsentPlugin", "message": "QualifyLead", "stage": 40,
                  "records": [ {{OptIn("lead", "00000000-0000-0000-0000-0000000000d1", "00000000-0000-0000-0000-0000000000b1", true, "2020-01-01")}}
                    { "logicalName": "vellavia_consent", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": {
                      "vellavia_consentedlead": { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1" } } },
                    {{Records}} ],
                  "inputs": { "LeadId": { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1" }, "CreateContact": true },
                  "outputs": { "CreatedEntities": { "references": [ { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } ] } } }
                """);

            Assert.Null(result.Error);
            // The consent is read back from the context after the run, so its lookup to the new
            // contact is the stored value.
            var consent = result.Context.GetEntityById("vellavia_consent", new Guid("00000000-0000-0000-0000-0000000000a1"));
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000c1"), consent.GetAttributeValue<EntityReference>("vellavia_consentedcontact").Id);
            // The lead's opt-in is copied as a new opt-in pointing at the contact. The contact's
            // flags are then recalculated from it, clearing donotemail.
            var optIn = Assert.Single(result.Changes.Created);
            Assert.Equal("contact", optIn.GetAttributeValue<EntityReference>("vellavia_contactid").LogicalName);
            Assert.False((bool)result.Changes.Updated.Single(e => e.LogicalName == "contact")["donotemail"]);
        }

        [Fact]
        public void QualifyLeadWithoutALeadDoesNothing()
        {
            // No LeadId is supplied, so the plug-in must return without error and update nothing.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.ConsentManager.RecalculateConsentPlugin", "message": "QualifyLead", "inputs": { "CreateContact": true } }
                """);

            Assert.Null(result.Error);
            Assert.Empty(result.Changes.Updated);
        }

        [Fact]
        public void MergeOfLeadsKeepsTheNewerOptInOnTheMasterLead()
        {
            // Lead d1 is master and d2 subordinate. For Newsletter, d2's opt-in is newer than d1's
            // opt-out, so a Newsletter opt-in is created on d1. For Calls, d1's own opt-in is
            // newer than d2's opt-out, so it stays and nothing is created for it.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.RecalculateConsentPlugin", "message": "Merge", "stage": 20,
                  "records": [ {{OptIn("lead", "00000000-0000-0000-0000-0000000000d2", "00000000-0000-0000-0000-0000000000b1", true, "2021-01-01")}}
                    {{OptIn("lead", "00000000-0000-0000-0000-0000000000d1", "00000000-0000-0000-0000-0000000000b1", false, "2020-01-01")}}
                    {{OptIn("lead", "00000000-0000-0000-0000-0000000000d2", "00000000-0000-0000-0000-0000000000b2", false, "2019-01-01")}}
                    {{OptIn("lead", "00000000-0000-0000-0000-0000000000d1", "00000000-0000-0000-0000-0000000000b2", true, "2020-01-01")}}
                    { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d2", "attributes": {} },
                    {{Records}} ],
                  "inputs": { "Target": { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000d1" },
                    "SubordinateId": { "guid": "00000000-0000-0000-0000-0000000000d2" } } }
                """);

            Assert.Null(result.Error);
            // A single deletion and a single creation show that only the Newsletter pair is
            // reconciled.
            Assert.Single(result.Changes.Deleted);
            var optIn = Assert.Single(result.Changes.Created);
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000d1"), optIn.GetAttributeValue<EntityReference>("vellavia_leadid").Id);
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000b1"), optIn.GetAttributeValue<EntityReference>("vellavia_consentableid").Id);
            // The master's flags are recalculated from both opt-ins, clearing email and phone.
            // Bulk postal mail is blocked by both consentables, and it is not part of the update.
            var lead = Assert.Single(result.Changes.Updated);
            Assert.False((bool)lead["donotemail"]);
            Assert.False((bool)lead["donotphone"]);
            Assert.False(lead.Contains("donotbulkpostalmail"));
        }
    }
}
