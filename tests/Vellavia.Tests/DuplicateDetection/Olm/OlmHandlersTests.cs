/*
 * Runs the OLM plug-in handlers through Scenario.Run against one shared organisation. Legacy
 * contacts map onto contacts and, through a parent mapping, legacy accounts onto accounts. The
 * organisation also has attribute maps for lastname and e-mail, a real-time exact-match rule on
 * e-mail, and seeded legacy and modern records. Run builds each scenario from a step fragment,
 * that organisation and any extra records, and Show, Id and Trace turn results into short strings
 * to compare. RefusedByTheDrawOr lets a case pass on either outcome of the licence draw.
 */
using System;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Olm
{
    public class OlmHandlersTests
    {
        /// <summary>
        /// Must equal the refusal exactly, where the merge tests only check that the error contains
        /// it.
        /// </summary>
        const string Refusal = "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.";

        // Legacy contacts (source 2: the legacy system, 1: Dynamics) mapped to contacts, under legacy accounts mapped to accounts;
        // legacy contacts are duplicates by e-mail. f1 is the legacy record of c1; f2 has no master yet; c3 is a contact of a1.
        const string Organisation = """
            "actions": { "vellavia_CheckForDuplicateRecords": "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction",
              "vellavia_TriggerRecalculation": "Vellavia.DuplicateDetectionPlus.OLM.UpdateLegacyRecordHandler" },
            "metadata": [
              { "logicalName": "vellavia_legacycontact", "primaryId": "vellavia_legacycontactid", "primaryName": "lastname",
                "attributes": { "vellavia_legacycontactid": "Uniqueidentifier", "lastname": "String", "emailaddress1": "String", "vellavia_source": "Picklist",
                  "vellavia_contactid": "Lookup", "vellavia_legacyaccountid": "Lookup", "vellavia_sourceid": "String", "vellavia_overridden": "String" } },
              { "logicalName": "contact", "primaryId": "contactid", "primaryName": "lastname",
                "attributes": { "contactid": "Uniqueidentifier", "lastname": "String", "emailaddress1": "String", "parentcustomerid": "Lookup" } } ],
            "records": [
              { "logicalName": "vellavia_legacymapping", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "vellavia_legacyentityname": "vellavia_legacycontact",
                "vellavia_modernentityname": "contact", "vellavia_masterrecordlookupname": "vellavia_contactid", "vellavia_sourcelocationfield": "vellavia_source",
                "vellavia_dynamicssourcelocationfieldvalue": 1, "vellavia_parentlegacymapping": { "logicalName": "vellavia_legacymapping", "id": "00000000-0000-0000-0000-0000000000b2" },
                "vellavia_parentlegacylookupfield": "vellavia_legacyaccountid", "vellavia_masterparentlookupfield": "parentcustomerid",
                "vellavia_legacysourceidfield": "vellavia_sourceid", "vellavia_dynamicsoverriddenfields": "vellavia_overridden", "statecode": { "option": 0 } } },
              { "logicalName": "vellavia_legacymapping", "id": "00000000-0000-0000-0000-0000000000b2", "attributes": { "vellavia_legacyentityname": "vellavia_legacyaccount",
                "vellavia_modernentityname": "account", "vellavia_masterrecordlookupname": "vellavia_accountid", "vellavia_sourcelocationfield": "vellavia_source",
                "vellavia_dynamicssourcelocationfieldvalue": 1, "statecode": { "option": 0 } } },
              { "logicalName": "entitymap", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "sourceentityname": "vellavia_legacycontact", "targetentityname": "contact" } },
              { "logicalName": "attributemap", "attributes": { "entitymapid": { "logicalName": "entitymap", "id": "00000000-0000-0000-0000-0000000000d1" },
                "sourceattributename": "lastname", "targetattributename": "lastname" } },
              { "logicalName": "attributemap", "attributes": { "entitymapid": { "logicalName": "entitymap", "id": "00000000-0000-0000-0000-0000000000d1" },
                "sourceattributename": "emailaddress1", "targetattributename": "emailaddress1" } },
              { "logicalName": "vellavia_dedupeplusconfiguration", "attributes": { "vellavia_baseentitytype": "vellavia_legacycontact", "vellavia_matchingentitytype": "vellavia_legacycontact",
                "vellavia_realtimeenabled": true, "vellavia_definition": "{ \"$type\": \"ExactMatch\", \"BaseFieldName\": \"emailaddress1\" }", "statecode": { "option": 0 } } },
              { "logicalName": "vellavia_legacyaccount", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "name": "Acme",
                "vellavia_accountid": { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000a1" } } },
              { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "lastname": "Smith", "emailaddress1": "jo@acme.com" } },
              { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3", "attributes": { "lastname": "Brown",
                "parentcustomerid": { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000a1" } } },
              { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": { "lastname": "Smith", "emailaddress1": "jo@acme.com",
                "vellavia_source": { "option": 2 }, "vellavia_contactid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } } },
              { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f2", "attributes": { "lastname": "Jones", "emailaddress1": "al@acme.com",
                "vellavia_source": { "option": 2 }, "vellavia_legacyaccountid": { "logicalName": "vellavia_legacyaccount", "id": "00000000-0000-0000-0000-0000000000e1" } } }
            """;

        /// <summary>
        /// The organisation text stops inside its open records array. Run therefore joins "{ ", the
        /// step, ", ", the organisation, the extra records and " ] }", which closes both the array
        /// and the object. Extra records must start with a comma, as ", { ... }" does. A changed
        /// organisation can be passed in, as the case without overridden fields does.
        /// </summary>
        static HostResult Run(string step, string records = "", string organisation = Organisation) => Scenario.Run("{ " + step + ", " + organisation + records + " ] }");

        /// <summary>
        /// Id("f2") gives the seeded id ending in f2.
        /// </summary>
        static Guid Id(string end) => new Guid("00000000-0000-0000-0000-0000000000" + end);

        // a record as "entity attr=value ...", a reference to a seeded record by the end of its id, to a new one by its entity
        static string Show(Entity e) => e.LogicalName + string.Concat(e.Attributes.Where(a => a.Key != "vellavia_sourceid").OrderBy(a => a.Key).Select(a => " " + a.Key + "=" + a.Value switch
        {
            EntityReference r => r.Id.ToString().StartsWith("00000000-0000-0000-0000-0000000000") ? r.Id.ToString().Substring(34) : r.LogicalName,
            OptionSetValue o => o.Value.ToString(),
            var v => v
        }));

        /// <summary>
        /// Trace lines carry a prefix before their text, so the match is on a space followed by the
        /// wanted ending. A missing line gives null, and more than one matching line throws.
        /// </summary>
        static string Trace(HostResult result, string line) => result.Trace.SingleOrDefault(t => t.EndsWith(" " + line));

        /// <summary>
        /// The duplicate check an OLM handler sends checks the licence for one request in ten, at random: then the job ends at
        /// its refusal having created nothing. Otherwise the job runs on, and <paramref name="ranOn"/> checks it.
        /// </summary>
        static void RefusedByTheDrawOr(HostResult result, Action ranOn)
        {
            // Only a null Error runs the checks. Any other error must be the refusal, so an
            // unexpected failure still fails the test.
            if (result.Error == null)
            {
                ranOn();
            }
            else
            {
                Assert.Equal(Refusal, result.Error);
                Assert.Empty(result.Changes.Created);
            }
        }

        [Fact]
        public void CreateLegacyRecordCreatesTheMasterOfANewRecordWithoutDuplicates()
        {
            // The new legacy contact comes from the legacy system (source 2), has an e-mail that
            // no seeded record shares, and sits under legacy account e1, whose master is account
            // a1. Through the parent mapping's lookup fields, its master contact gets the two
            // mapped fields and parentcustomerid a1.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.CreateLegacyRecordHandler", "message": "Create", "stage": 20,
                "inputs": { "Target": { "logicalName": "vellavia_legacycontact", "attributes": { "lastname": "Green", "emailaddress1": "di@acme.com", "vellavia_source": { "option": 2 },
                  "vellavia_legacyaccountid": { "logicalName": "vellavia_legacyaccount", "id": "00000000-0000-0000-0000-0000000000e1" } } } }
                """);

            RefusedByTheDrawOr(result, () =>
            {
                var master = result.Changes.Created.Single();
                Assert.Equal("contact emailaddress1=di@acme.com lastname=Green parentcustomerid=a1", Show(master));
                // The link to the new master is set on the Target itself.
                Assert.Equal(master.Id, ((Entity)result.Target).GetAttributeValue<EntityReference>("vellavia_contactid").Id);
            });
        }

        [Theory]
        // a record from Dynamics is left as it is; a duplicate of f1 would take c1's best-guess master, which the licence refuses
        [InlineData(1, "al@acme.com", null)]
        [InlineData(2, "jo@acme.com", Refusal)]
        public void CreateLegacyRecordLeavesRecordsFromDynamicsAndEndsAtTheLicenceRefusalForADuplicate(int source, string email, string error)
        {
            // Source 1 is the mapping's Dynamics value, so that record gets no master and no
            // error. A legacy-system record with f1's e-mail is a duplicate and ends at the
            // refusal, with no master linked.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.CreateLegacyRecordHandler", "message": "Create", "stage": 20,
                "inputs": { "Target": { "logicalName": "vellavia_legacycontact", "attributes": { "lastname": "Smith", "emailaddress1": "EMAIL", "vellavia_source": { "option": SOURCE } } } }
                """.Replace("EMAIL", email).Replace("SOURCE", source.ToString()));

            Assert.Equal(error, result.Error);
            Assert.Empty(result.Changes.Created);
            Assert.False(((Entity)result.Target).Contains("vellavia_contactid"));
        }

        [Theory]
        // on Update the new master goes into the Target; a recalculation writes it to the record
        [InlineData("Update", """{ "Target": { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f2", "attributes": { "emailaddress1": "al@acme.com", "vellavia_legacyaccountid": """ +
            """{ "logicalName": "vellavia_legacyaccount", "id": "00000000-0000-0000-0000-0000000000e1" } } } }""")]
        [InlineData("vellavia_TriggerRecalculation", """{ "RecordId": "00000000-0000-0000-0000-0000000000f2", "LogicalName": "vellavia_legacycontact" }""")]
        public void UpdateLegacyRecordCreatesAMasterForARecordWithoutDuplicates(string message, string inputs)
        {
            // f2 has no master and shares its e-mail with no other record, so both messages create
            // a master with the mapped fields and with parentcustomerid a1, taken from its legacy
            // account e1.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.UpdateLegacyRecordHandler", "message": "MESSAGE", "inputs": INPUTS
                """.Replace("MESSAGE", message).Replace("INPUTS", inputs));

            RefusedByTheDrawOr(result, () =>
            {
                var master = result.Changes.Created.Single();
                Assert.Equal("contact emailaddress1=al@acme.com lastname=Jones parentcustomerid=a1", Show(master));
                var legacy = result.Context.CreateQuery("vellavia_legacycontact").Single(l => l.Id == Id("f2"));
                // On Update the stored f2 stays unlinked; after a recalculation it points at the
                // new master.
                Assert.Equal(message == "Update" ? null : master.Id, legacy.GetAttributeValue<EntityReference>("vellavia_contactid")?.Id);
                Assert.NotNull(Trace(result, "Didn't find winning group"));
            });
        }

        [Theory]
        // a change to no rule's field recalculates the master of the group; a recalculation of f1 finds its own group:
        // both go on to the best-guess master, which the licence refuses; such a change to a record with no master yet is left
        [InlineData("Update", """{ "Target": { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": { "lastname": "Smyth" } } }""",
            Refusal, "No impacted dedupe rules, recalculating existing master")]
        [InlineData("Update", """{ "Target": { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f2", "attributes": { "lastname": "Jonas" } } }""",
            null, "No existing master - nothing to do")]
        [InlineData("vellavia_TriggerRecalculation", """{ "RecordId": "00000000-0000-0000-0000-0000000000f1", "LogicalName": "vellavia_legacycontact" }""",
            Refusal, "Found single group 00000000-0000-0000-0000-0000000000c1, recalculating master")]
        [InlineData("Update", """{ "Target": { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": { "vellavia_duplicatedetectedid": "D1" } } }""",
            null, "vellavia_duplicatedetectedid field is set - nothing to do")]
        [InlineData("vellavia_TriggerRecalculation", """{ "RecordId": "00000000-0000-0000-0000-0000000000f1" }""",
            "vellavia_TriggerRecalculation action called with missing details", null)]
        public void UpdateLegacyRecordRecalculatesTheGroupOfTheRecord(string message, string inputs, string error, string trace)
        {
            // The cases in order: a lastname change on f1, which has a master; the same change on
            // f2, which has none; a recalculation of f1; a change that sets
            // vellavia_duplicatedetectedid; and a recalculation without LogicalName, which fails
            // with its own message.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.UpdateLegacyRecordHandler", "message": "MESSAGE", "inputs": INPUTS
                """.Replace("MESSAGE", message).Replace("INPUTS", inputs));

            Assert.Equal(error, result.Error);
            // the group is found past the duplicate check, unless its draw refuses
            Assert.True(trace == null || Trace(result, trace) != null || result.Trace.Last().EndsWith("re-running duplicate detection"), string.Join("\n", result.Trace));
            // In no case is a record created or a contact updated, whether the run refuses, finds
            // nothing to do or fails for missing details.
            Assert.Empty(result.Changes.Created);
            Assert.DoesNotContain(result.Changes.Updated, u => u.LogicalName == "contact");
        }

        [Theory]
        // a new contact gets a legacy record from Dynamics; a change to a contact goes into its legacy record from Dynamics,
        // adding to the fields it overrides; a change made by another plug-in (depth 2) is left; with a mapping that keeps no
        // overridden fields, the legacy record from Dynamics still gets the change
        [InlineData("Create", 1, """{ "lastname": "Brown" }""",
            "vellavia_legacycontact emailaddress1=jo@acme.com lastname=Brown vellavia_contactid=c3 vellavia_overridden=lastname;emailaddress1 vellavia_source=1", "")]
        [InlineData("Update", 1, """{ "lastname": "Black", "vellavia_source": { "option": 1 }, "vellavia_overridden": "emailaddress1", "vellavia_contactid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3" } }""",
            "", "vellavia_legacycontact emailaddress1=jo@acme.com lastname=Brown vellavia_overridden=emailaddress1;lastname")]
        [InlineData("Update", 2, """{ "lastname": "Black" }""", "", "")]
        [InlineData("Create", 1, """{ "lastname": "Brown" }""",
            "vellavia_legacycontact emailaddress1=jo@acme.com lastname=Brown vellavia_contactid=c3 vellavia_source=1", "", false)]
        [InlineData("Update", 1, """{ "lastname": "Black", "vellavia_source": { "option": 1 }, "vellavia_contactid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3" } }""",
            "", "vellavia_legacycontact emailaddress1=jo@acme.com lastname=Brown", false)]
        public void CreateOrUpdateMasterRecordMirrorsTheMasterIntoItsDynamicsLegacyRecord(string message, int depth, string legacy, string created, string updated, bool overridden = true)
        {
            // The Target is contact c3 with a lastname and e-mail, and legacy record f3 is added
            // with each case's attributes. Case 1: f3 is not linked to c3, so Create makes a new
            // Dynamics legacy record (source 1) that copies the mapped fields and lists both as
            // overridden. Case 2: f3 is c3's Dynamics record overriding emailaddress1, so Update
            // writes the mapped fields into it and appends lastname, giving
            // emailaddress1;lastname. Case 3 runs at depth 2 and changes nothing.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.CreateOrUpdateMasterRecordHandler", "message": "MESSAGE", "depth": DEPTH,
                "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3", "attributes": { "lastname": "Brown", "emailaddress1": "jo@acme.com" } } }
                """.Replace("MESSAGE", message).Replace("DEPTH", depth.ToString()),
                """, { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f3", "attributes": LEGACY }""".Replace("LEGACY", legacy),
                overridden ? Organisation : Organisation.Replace("\"vellavia_dynamicsoverriddenfields\": \"vellavia_overridden\", ", ""));

            Assert.Null(result.Error);
            Assert.Equal(created, string.Join("; ", result.Changes.Created.Select(Show)));
            // Updates to mapping records are left out of the comparison.
            Assert.Equal(updated, string.Join("; ", result.Changes.Updated.Where(u => u.LogicalName != "vellavia_legacymapping").Select(Show)));
            // Show hides vellavia_sourceid, so it is checked here: on Create the new legacy record
            // carries it, and on Update no created record does.
            Assert.Equal(message == "Create", result.Changes.Created.Any(c => c.Contains("vellavia_sourceid")));
        }

        [Theory]
        [InlineData("Delete", "Deletion of this record is disabled by the vellavia duplicare OLM system.")]
        [InlineData("Update", null)]
        public void DeletePreventionRefusesDeletes(string message, string error)
        {
            // A pre-operation step: a Delete is refused with this message, while Update passes.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.DeletePreventionHandler", "message": "MESSAGE", "stage": 20,
                "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } }
                """.Replace("MESSAGE", message));

            Assert.Equal(error, result.Error);
        }

        [Theory]
        // contacts of two accounts, of the same account, and one without an account
        [InlineData("a2", "Merging of these records is prevented by the vellavia duplicare OLM system as it doesn't adhere to enforced hierarchy.")]
        [InlineData("a1", null)]
        [InlineData(null, null)]
        public void MergeVerificationKeepsMergesWithinTheHierarchy(string parent, string error)
        {
            // Target c3 sits under account a1, and c2 is added as the subordinate. The inner
            // Replace turns PARENT in the lookup fragment into the case's parent, giving an id
            // ending in a2 or a1. The outer Replace puts that fragment after c2's lastname, or
            // nothing when parent is null. Only a subordinate under a different account is
            // refused; a subordinate with no account passes.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.MergeVerificationHander", "message": "Merge", "stage": 20,
                "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3" }, "SubordinateId": { "guid": "00000000-0000-0000-0000-0000000000c2" },
                  "UpdateContent": { "logicalName": "contact", "attributes": {} }, "PerformParentingChecks": false }
                """, """, { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "lastname": "Brown" PARENT } }"""
                .Replace("PARENT", parent == null ? "" : """, "parentcustomerid": { "logicalName": "account", "id": "00000000-0000-0000-0000-0000000000PARENT" }""".Replace("PARENT", parent)));

            Assert.Equal(error, result.Error);
            // A refused merge leaves five trace lines; an allowed merge leaves none.
            Assert.Equal(error == null ? 0 : 5, result.Trace.Length);
        }

        [Theory]
        [InlineData("Update", 2)]
        [InlineData("Create", 0)]
        public void ProcessQueuedOlmRequestsRecalculatesEachQueuedRecord(string message, int recalculated)
        {
            // The shared variable lists queued records as id=entity pairs split by |, here f3 and
            // f4, both seeded as Dynamics records (source 1). On Update each queued record is
            // recalculated; on Create none is, so no trace mentions them.
            var result = Run("""
                "plugin": "Vellavia.DuplicateDetectionPlus.OLM.ProcessQueuedOlmRequestsHandler", "message": "MESSAGE",
                "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "lastname": "Smyth" } } },
                "sharedVariables": { "QueuedRequests": "00000000-0000-0000-0000-0000000000f3=vellavia_legacycontact|00000000-0000-0000-0000-0000000000f4=vellavia_legacycontact" }
                """.Replace("MESSAGE", message), """
                , { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f3", "attributes": { "lastname": "Smith", "vellavia_source": { "option": 1 } } }
                , { "logicalName": "vellavia_legacycontact", "id": "00000000-0000-0000-0000-0000000000f4", "attributes": { "lastname": "Smyth", "vellavia_source": { "option": 1 } } }
                """);

            // each queued record runs vellavia_TriggerRecalculation, which leaves these records from Dynamics as they are
            Assert.Null(result.Error);
            // There is one Source is Dynamics line per recalculated record. The second check
            // expects one trace per queued record, naming its entity and id in queue order.
            Assert.Equal(recalculated, result.Trace.Count(t => t.EndsWith(" Source is Dynamics - nothing to do")));
            Assert.Equal(recalculated == 0 ? new string[0] : new[] { "vellavia_legacycontact 00000000-0000-0000-0000-0000000000f3", "vellavia_legacycontact 00000000-0000-0000-0000-0000000000f4" },
                result.Trace.Where(t => t.StartsWith("vellavia_legacycontact ")));
        }
    }
}
