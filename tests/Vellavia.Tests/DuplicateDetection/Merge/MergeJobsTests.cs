/*
 * Runs the plug-ins behind merge and batch-job actions through Scenario.Run. It takes a JSON
 * scenario naming the plug-in type, message and inputs, the seeded records and, where needed, the
 * stage, user, metadata and pre-images. It returns the error, the created and updated records, the
 * outputs, the target and the data context. Most scenarios are raw string templates whose
 * upper-case placeholders are filled with Replace. The cases cover licence refusal, creating an
 * account and contact for leads, running a queued request, listing views for a rule, unmerging and
 * resolving duplicate groups.
 */
using System;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Newtonsoft.Json.Linq;
using Vellavia.DuplicateDetectionPlus;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Merge
{
    public class MergeJobsTests
    {
        /// <summary>
        /// The exact licence refusal text. The first theory only requires the error to contain it,
        /// so the error may carry more text around it.
        /// </summary>
        const string Refusal = "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.";
        /// <summary>
        /// The calling user's id in these scenarios. A queued request hashed for this id passes the
        /// user check.
        /// </summary>
        const string User = "00000000-0000-0000-0000-0000000000f1";

        /// <summary>
        /// Each merge action gets inputs in its own shape; where it takes JsonString, the merge
        /// details are nested as an escaped JSON string. Even with two seeded contacts to work on,
        /// each action ends at the refusal and updates nothing.
        /// </summary>
        [Theory]
        [InlineData("MultiRecordMergeDetailsAction", "vellavia_MultiRecordMergeDetails", """{ "EntityType": "contact", "RecordIds": "00000000-0000-0000-0000-0000000000c1,00000000-0000-0000-0000-0000000000c2" }""")]
        [InlineData("MultiRecordQuickMergeQueue", "vellavia_MultiRecordQuickMergeQueue", """{ "OutputFormat": "WebApi", "QuickMerge": false, "JsonString": "{ \"LogicalName\": \"contact\", \"RecordId\": \"00000000-0000-0000-0000-0000000000c1\", \"SubordinateIds\": [ \"00000000-0000-0000-0000-0000000000c2\" ] }" }""")]
        [InlineData("MultiRecordMergeAction", "vellavia_MultiRecordMerge", """{ "IgnoreExclusions": true, "JsonString": "{ \"LogicalName\": \"contact\", \"RecordId\": \"00000000-0000-0000-0000-0000000000c1\", \"SubordinateIds\": [ \"00000000-0000-0000-0000-0000000000c2\" ] }" }""")]
        public void LicensedMergeJobsEndAtTheLicenceRefusal(string plugin, string message, string inputs)
        {
            // PLUGIN, MESSAGE and INPUTS are swapped in as plain text, so each inputs value must
            // already be valid JSON.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.PLUGIN", "message": "MESSAGE", "inputs": INPUTS,
                  "records": [ { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "lastname": "Smith" } },
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "lastname": "Smith" } } ] }
                """.Replace("PLUGIN", plugin).Replace("MESSAGE", message).Replace("INPUTS", inputs));

            Assert.Contains(Refusal, result.Error);
            Assert.Empty(result.Changes.Updated);
        }

        [Theory]
        // an account and a contact for two leads; an account for a contact, without leads (as the quick merge queues it)
        [InlineData("""{ "Account": { "logicalName": "account", "attributes": { "name": "Acme" } }, "Contact": { "logicalName": "contact", "attributes": { "lastname": "Smith" } }, "AccountId": null, "ContactId": null, "LeadIds": "00000000-0000-0000-0000-0000000000e1,00000000-0000-0000-0000-0000000000e2" }""",
            "account name=Acme originatingleadid=e1; contact lastname=Smith originatingleadid=e1 parentcustomerid=account",
            "account primarycontactid=contact; lead parentaccountid=account parentcontactid=contact; lead parentaccountid=account parentcontactid=contact")]
        [InlineData("""{ "Account": { "logicalName": "account", "attributes": { "name": "Acme" } }, "Contact": null, "AccountId": null, "ContactId": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" }, "LeadIds": null }""",
            "account name=Acme primarycontactid=c1", "contact parentcustomerid=account")]
        public void CreateAccountContactForLeadCreatesTheRecordsAndLinksThem(string inputs, string created, string updated)
        {
            // Seeds contact c1, which the second case links to, and leads e1 and e2, which the
            // first case names.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.CreateAccountContactForLeadAction", "message": "vellavia_CreateAccountContactforLead", "inputs": INPUTS,
                  "records": [ { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "lastname": "Jones" } },
                    { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "lastname": "Smith" } },
                    { "logicalName": "lead", "id": "00000000-0000-0000-0000-0000000000e2", "attributes": { "lastname": "Smith" } } ] }
                """.Replace("INPUTS", inputs));

            // a reference to a seeded record by the end of its id, to a new record by its entity
            string Show(Entity e) => e.LogicalName + string.Concat(e.Attributes.OrderBy(a => a.Key).Select(a => " " + a.Key + "=" + (a.Value is EntityReference r
                ? (r.Id.ToString().StartsWith("00000000-0000-0000-0000-0000000000") ? r.Id.ToString().Substring(34) : r.LogicalName) : a.Value)));
            Assert.Null(result.Error);
            // Show sorts attributes by key. Substring(34) keeps the last two characters of a
            // seeded id, so ...0000c1 shows as c1, while a reference to a record created in the
            // run shows its entity, as parentcustomerid=account does.
            Assert.Equal(created, string.Join("; ", result.Changes.Created.Select(Show)));
            // In the first case the account is created without primarycontactid and gets it by a
            // later update, and each lead gets both parents. In the second case the account is
            // created already pointing at c1, and c1 is updated to point back.
            Assert.Equal(updated, string.Join("; ", result.Changes.Updated.Select(Show)));
        }

        /// <summary>A request queued by the merge as MultiRecordQuickMergeQueue hands it over: serialized, with the user hash of a system request.</summary>
        static OrganizationRequest Queued(bool system, string user)
        {
            // The serializer type is found by name in the plug-in assembly, and its static
            // WrapInAction is invoked with the update, the system flag and the user id. The
            // resulting request carries Request and User parameters.
            var serializer = typeof(ExecuteMissingWebAPIAction).Assembly.GetType("Vellavia.DuplicateDetectionPlus.Models.QueueModels.OrganizationRequestSerializer");
            // c1 is seeded with a different lastname, so finding this new lastname stored shows
            // that the queued request ran.
            var update = new UpdateRequest { Target = new Entity("contact", new Guid("00000000-0000-0000-0000-0000000000c1")) { ["lastname"] = "Smyth" } };
            return (OrganizationRequest)serializer.GetMethod("WrapInAction").Invoke(null, new object[] { update, system, new Guid(user) });
        }

        [Theory]
        // run as the user; as the system with the hash of this request and user; refused with the hash of another user
        [InlineData(false, User, null, "Smyth")]
        [InlineData(true, User, null, "Smyth")]
        [InlineData(true, "00000000-0000-0000-0000-0000000000f2", "Invalid User parameter", "Smith")]
        public void ExecuteMissingWebApiRunsAQueuedRequest(bool system, string hashedFor, string error, string lastname)
        {
            var queued = Queued(system, hashedFor);
            // the serializer is made once, not once more for each request
            var serializers = AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic);
            Assert.Equal((string)queued["Request"], (string)Queued(system, hashedFor)["Request"]);
            Assert.Equal(serializers, AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic));
            // The scenario is built as a JObject so the serialized Request and User strings go in
            // as escaped JSON string values.
            var result = Scenario.Run(new JObject
            {
                ["plugin"] = "Vellavia.DuplicateDetectionPlus.ExecuteMissingWebAPIAction",
                ["message"] = "vellavia_ExecuteMissingWebAPIAction",
                ["userId"] = User,
                ["inputs"] = new JObject { ["Request"] = (string)queued["Request"], ["User"] = (string)queued["User"] },
                ["records"] = JArray.Parse("""[ { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "lastname": "Smith" } } ]""")
            }.ToString());

            Assert.Equal(error, result.Error);
            // With another user's hash the run ends with Invalid User parameter and c1 keeps its
            // seeded lastname. In the other two cases the update is applied.
            Assert.Equal(lastname, result.Context.CreateQuery("contact").Single()["lastname"]);
        }

        [Theory]
        // the active views of the rule's entity, or of both entities of a rule from leads (user views first, by name)
        [InlineData("00000000-0000-0000-0000-0000000000a1", "Active Contacts both False, My Contacts both True", null)]
        [InlineData("00000000-0000-0000-0000-0000000000a2", "Active Contacts matching False, My Contacts matching True, Open Leads base False", null)]
        [InlineData("00000000-0000-0000-0000-0000000000a3", "",
            "Only rules for the same entity type, or from Leads to Accounts or Contacts, can be selected for batch jobs. This rule matches from Contacts to Accounts")]
        public void GetAvailableViewsListsTheViewsOfTheRuleEntities(string rule, string views, string error)
        {
            // Three rules: contact to contact, lead to contact, and contact to account. Only
            // active views of a rule entity are listed, so Inactive Contacts (statecode 1) and
            // Active Accounts never appear. The system My Contacts does not appear beside the user
            // view of the same name. The metadata's display collection names fill the refusal
            // text.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.GetAvailableViewsAction", "message": "vellavia_GetAvailableViews",
                  "inputs": { "DedupeRuleset": { "logicalName": "vellavia_dedupeplusconfiguration", "id": "RULE" }, "UserId": { "logicalName": "systemuser", "id": "USER" } },
                  "userId": "USER",
                  "metadata": [ { "logicalName": "contact", "displayCollectionName": "Contacts" }, { "logicalName": "account", "displayCollectionName": "Accounts" },
                    { "logicalName": "lead", "displayCollectionName": "Leads" } ],
                  "records": [
                    { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_baseentitytype": "contact", "vellavia_matchingentitytype": "contact" } },
                    { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000a2", "attributes": { "vellavia_baseentitytype": "lead", "vellavia_matchingentitytype": "contact" } },
                    { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000a3", "attributes": { "vellavia_baseentitytype": "contact", "vellavia_matchingentitytype": "account" } },
                    { "logicalName": "userquery", "attributes": { "name": "My Contacts", "returnedtypecode": "contact", "statecode": { "option": 0 } } },
                    { "logicalName": "savedquery", "attributes": { "name": "My Contacts", "description": "Owned", "returnedtypecode": "contact", "statecode": { "option": 0 } } },
                    { "logicalName": "savedquery", "attributes": { "name": "Active Contacts", "returnedtypecode": "contact", "statecode": { "option": 0 } } },
                    { "logicalName": "savedquery", "attributes": { "name": "Inactive Contacts", "returnedtypecode": "contact", "statecode": { "option": 1 } } },
                    { "logicalName": "savedquery", "attributes": { "name": "Open Leads", "returnedtypecode": "lead", "statecode": { "option": 0 } } },
                    { "logicalName": "savedquery", "attributes": { "name": "Active Accounts", "returnedtypecode": "account", "statecode": { "option": 0 } } } ] }
                """.Replace("RULE", rule).Replace("USER", User));

            Assert.Equal(error, result.Error);
            // When there is no Results output, an empty collection is compared instead, which
            // joins to the empty string.
            var results = result.Outputs.TryGetValue("Results", out EntityCollection found) ? found : new EntityCollection();
            // Each view shows its name, its returnedtypecode rewritten to the rule side it serves
            // (both, base or matching), and isuserdefined. GetAttributeValue<bool> reads a missing
            // isuserdefined as False.
            Assert.Equal(views, string.Join(", ", results.Entities.Select(v => $"{v["name"]} {v["returnedtypecode"]} {v.GetAttributeValue<bool>("isuserdefined")}")));
        }

        [Theory]
        // reactivating a merged record clears its master; another update leaves it
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void UnmergeClearsTheMasterOfAReactivatedRecord(int statecode, bool cleared)
        {
            // A pre-operation Update (stage 20) whose Target sets statecode; the pre-image says c2
            // points at master c1 through vellavia_masterid.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.UnmergePlugin", "message": "Update", "stage": 20,
                  "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "statecode": { "option": STATE } } } },
                  "preImages": { "PreImage": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2",
                    "attributes": { "vellavia_masterid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } } } } }
                """.Replace("STATE", statecode.ToString()));

            var target = (Entity)result.Target;
            Assert.Equal(cleared, target.Contains("vellavia_masterid"));
            // When the master is cleared, the attribute is added to the Target with a null value,
            // so Contains is true and the value is null. When it is left, the attribute is absent
            // and also reads as null.
            Assert.Null(target.GetAttributeValue<EntityReference>("vellavia_masterid"));
        }

        [Theory]
        // a group resolved or skipped is closed, and counted as resolved in its batch job
        [InlineData(false, 2)]
        [InlineData(true, 888880000)]
        public void ResolveDuplicateGroupClosesTheGroupAndCountsIt(bool skip, int statuscode)
        {
            // The target group b2 belongs to job d1, which starts at 3 resolved groups. Group b1
            // and job d2 sit beside them as a second job with its own group.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.ResolveDuplicateGroupAction", "message": "vellavia_ResolveDuplicateGroup",
                  "inputs": { "Target": { "logicalName": "vellavia_batchduplicategroup", "id": "00000000-0000-0000-0000-0000000000b2" }, "Skip": SKIP },
                  "records": [
                    { "logicalName": "vellavia_batchduplicatedetectionjob", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_resolvedgroups": 3 } },
                    { "logicalName": "vellavia_batchduplicatedetectionjob", "id": "00000000-0000-0000-0000-0000000000d2", "attributes": { "vellavia_resolvedgroups": 0 } },
                    { "logicalName": "vellavia_batchduplicategroup", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": {
                      "vellavia_batchduplicatedetectionjob": { "logicalName": "vellavia_batchduplicatedetectionjob", "id": "00000000-0000-0000-0000-0000000000d2" } } },
                    { "logicalName": "vellavia_batchduplicategroup", "id": "00000000-0000-0000-0000-0000000000b2", "attributes": { "vellavia_automergeactions": "[]",
                      "vellavia_batchduplicatedetectionjob": { "logicalName": "vellavia_batchduplicatedetectionjob", "id": "00000000-0000-0000-0000-0000000000d1" } } } ] }
                """.Replace("SKIP", skip ? "true" : "false"));

            Assert.Null(result.Error);
            var group = result.Context.CreateQuery("vellavia_batchduplicategroup").Single(g => g.Id == new Guid("00000000-0000-0000-0000-0000000000b2"));
            // Both paths close the group with statecode 1. statuscode is 2 when the group is
            // resolved and 888880000 when it is skipped.
            Assert.Equal((1, statuscode), (group.GetAttributeValue<OptionSetValue>("statecode").Value, group.GetAttributeValue<OptionSetValue>("statuscode").Value));
            // Resolving empties the stored auto-merge actions; skipping leaves them as they were.
            Assert.Equal(skip ? "[]" : "", group["vellavia_automergeactions"]);
            // d1 goes from 3 to 4 resolved groups whether the group was resolved or skipped.
            Assert.Equal(4, result.Context.CreateQuery("vellavia_batchduplicatedetectionjob").Single(j => j.Id == new Guid("00000000-0000-0000-0000-0000000000d1"))["vellavia_resolvedgroups"]);
        }
    }
}
