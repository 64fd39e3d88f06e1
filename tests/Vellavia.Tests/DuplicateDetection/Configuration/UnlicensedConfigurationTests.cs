/*
 * Drives the three configuration handlers through Scenario.Run and checks what each adds or strips
 * from the schema, the plug-in steps, the duplicate rules and the ribbon. Each test joins
 * raw-string JSON record fragments into one scenario with Run. Run appends the plug-in
 * registrations after the test's own records and, for a Delete, passes the first record as the
 * pre-image. So the deleted configuration must come first, and every fragment placed before
 * Registration must end with a comma. Afterwards the assertions read the host's metadata, its
 * record store, the recorded created and deleted lists and the ribbon diff XML. Three of the four
 * tests also require the publish-all flag to be set.
 */
using System;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Configuration
{
    /// <summary>The configuration handlers' paths that ask for no licence: a dedupe configuration made or switched on,
    /// and the removal of dedupe, merge and phone field features (schema, plug-in steps, duplicate rules and ribbons).</summary>
    public class UnlicensedConfigurationTests
    {
        /// <summary>
        /// A solution record that RibbonInSolution's solutioncomponent points at by id. It ends
        /// with a comma, so more records can follow it directly.
        /// </summary>
        const string Solution = """
            { "logicalName": "solution", "id": "00000000-0000-0000-0000-000000000051", "attributes": { "uniquename": "Vellavia_DuplicateDetectionPlus_Customizations", "version": "1.0.0" } },
            """;

        // the entity ENTITY (metadata id ...61) in the solution, with a ribbon holding the custom action ACTION
        const string RibbonInSolution = Solution + """
            { "logicalName": "solutioncomponent", "attributes": { "solutionid": { "logicalName": "solution", "id": "00000000-0000-0000-0000-000000000051" },
              "componenttype": { "option": 1 }, "objectid": { "guid": "00000000-0000-0000-0000-000000000061" }, "rootcomponentbehavior": { "option": 1 } } },
            { "logicalName": "ribboncustomization", "attributes": { "entity": "ENTITY", "ribbondiffxml": "<RibbonDiffXml><CustomActions><CustomAction Id='ACTION' /></CustomActions></RibbonDiffXml>" } },
            """;

        /// <summary>
        /// Plug-in types, the Create and Update messages and a contact Create filter whose ids the
        /// tests' step records point at (plug-in types ...01, ...03 and ...04, filter ...21). Run
        /// appends this last, so it has no trailing comma and closes the records array.
        /// </summary>
        const string Registration = """
            { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000001", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction" } },
            { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000002", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.DuplicateReportingPlugin" } },
            { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000003", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.UnmergePlugin" } },
            { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000004", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.StandardizePhoneNumbersPlugin" } },
            { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000011", "attributes": { "name": "Create" } },
            { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000012", "attributes": { "name": "Update" } },
            { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000021", "attributes": { "primaryobjecttypecode": "contact", "sdkmessageid": { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000011" } } }
            """;

        // a Delete's pre-image is the record removed, the first of the records
        static HostResult Run(string plugin, string message, string inputs, string records, string metadata) => Scenario.Run("{ \"plugin\": \"Vellavia.DuplicateDetectionPlus." + plugin
            + "\", \"message\": \"" + message + "\", \"inputs\": " + inputs + ", \"records\": [ " + records + Registration + " ], \"metadata\": [ " + metadata + " ]"
            + (message == "Delete" ? ", \"preImages\": { \"PreImage\": " + records.Substring(0, records.IndexOf("},\n", StringComparison.Ordinal) + 1) + " }" : "") + " }");

        /// <summary>
        /// Builds SetStateDynamicEntity inputs for id ...d1, the id every configuration fragment in
        /// this class uses. The status is the state plus one, so state 0 gives status 1 and state 1
        /// gives status 2.
        /// </summary>
        static string SetState(string logicalName, int state) =>
            "{ \"EntityMoniker\": { \"logicalName\": \"" + logicalName + "\", \"id\": \"00000000-0000-0000-0000-0000000000d1\" }, \"State\": { \"option\": " + state + " }, \"Status\": { \"option\": " + (state + 1) + " } }";

        /// <summary>
        /// Single fails the test unless the store ends with exactly one ribbon customisation
        /// record.
        /// </summary>
        static Entity Ribbon(HostResult result) => result.Context.CreateQuery("ribboncustomization").Single();

        /// <summary>
        /// Reads the flag from the one global dedupe configuration in the store. A missing
        /// attribute reads as false, so the asserts that call this fail if the handler never sets
        /// the flag.
        /// </summary>
        static bool PublishAllRequired(HostResult result) =>
            result.Context.CreateQuery("vellavia_globaldedupeconfiguration").Single().GetAttributeValue<bool>("vellavia_publishallrequired");

        /// <summary>
        /// STATE is replaced with 0 or 1 for the statecode option, and the id matches SetState's
        /// target. The fragment has no trailing comma, so callers add ",\n" when records follow;
        /// Run's pre-image search also relies on that "},\n".
        /// </summary>
        const string DedupeConfiguration = """
            { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_baseentitytype": "contact",
              "vellavia_matchingentitytype": "contact", "vellavia_globalsearchenabled": true, "statecode": { "option": STATE } } }
            """;

        /// <summary>
        /// Contact metadata whose metadata id matches the solution component's objectid. FIELDS is
        /// replaced either with nothing or with a comma-led attribute entry, giving for example
        /// lastname plus vellavia_duplicatedetectedid.
        /// </summary>
        const string Contact = """
            { "logicalName": "contact", "displayName": "Contact", "objectTypeCode": 2, "metadataId": "00000000-0000-0000-0000-000000000061", "attributes": { "lastname": "String" FIELDS } }
            """;

        // made, or switched on: the detected id field, the import step, the duplicate rule and the global search button
        [Theory]
        [InlineData("Create", "")]
        [InlineData("SetStateDynamicEntity", DedupeConfiguration)]
        public void ConfigurationHandlerAddsDuplicateDetection(string message, string configuration)
        {
            // Create sends the active configuration (state 0) itself as the target. The SetState
            // row instead switches a stored copy of the same record to state 0.
            var inputs = message == "Create" ? "{ \"Target\": " + DedupeConfiguration.Replace("STATE", "0") + " }" : SetState("vellavia_dedupeplusconfiguration", 0);

            // For SetState the stored configuration starts inactive (STATE 1) and is followed by
            // ",\n" so that Registration can come after it. For Create the configuration is empty,
            // so the records are Registration alone.
            var result = Run("ConfigurationHandler", message, inputs, configuration.Replace("STATE", "1") + (configuration == "" ? "" : ",\n"), Contact.Replace("FIELDS", ""));

            Assert.Null(result.Error);
            // The contact metadata starts with lastname only, so this field must have been added
            // by the handler.
            Assert.NotNull(result.Context.GetEntityMetadataByName("contact").Attributes.SingleOrDefault(a => a.LogicalName == "vellavia_duplicatedetectedid"));
            // Single also asserts that exactly one step was created.
            var step = result.Changes.Created.Single(e => e.LogicalName == "sdkmessageprocessingstep");
            Assert.Equal("Prevent importing duplicate contact", step.GetAttributeValue<string>("name"));
            Assert.Equal("Vellavia DuplicateDetectionPlus contact to contact DeDupe rule", result.Changes.Created.Single(e => e.LogicalName == "duplicaterule").GetAttributeValue<string>("name"));
            Assert.Equal("vellavia_duplicatedetectedid", result.Changes.Created.Single(e => e.LogicalName == "duplicaterulecondition").GetAttributeValue<string>("baseattributename"));
            // the step and the entity in the unmanaged solution, the entity with the global search button
            Assert.Equal(new[] { (92, step.Id), (1, Guid.Parse("00000000-0000-0000-0000-000000000061")) }, result.Context.CreateQuery("solutioncomponent").AsEnumerable()
                .Select(c => (c.GetAttributeValue<OptionSetValue>("componenttype").Value, c.GetAttributeValue<Guid>("objectid"))));
            // The expected action uses double-quoted attributes, unlike the single-quoted ids in
            // the seeded RibbonInSolution XML, so this matches only XML the handler wrote.
            Assert.Contains("<CustomAction Id=\"vellavia.contact.GlobalSearch.CustomAction\"", Ribbon(result).GetAttributeValue<string>("ribbondiffxml"));
            // Both add paths must leave the publish-all flag set.
            Assert.True(PublishAllRequired(result));
        }

        // removed or switched off: all of it; global search turned off: the button only
        [Theory]
        [InlineData("Delete", true)]
        [InlineData("SetStateDynamicEntity", true)]
        [InlineData("Update", false)]
        public void ConfigurationHandlerRemovesDuplicateDetection(string message, bool all)
        {
            // Seeds everything the add path creates: the active configuration first (it becomes
            // the Delete pre-image), the contact ribbon holding the global search action inside
            // the solution, the import step on plug-in type ...01 with filter ...21, and the
            // active duplicate rule. The last fragment ends with a comma so that Registration can
            // follow.
            var records = DedupeConfiguration.Replace("STATE", "0") + ",\n" + RibbonInSolution.Replace("ENTITY", "contact").Replace("ACTION", "vellavia.contact.GlobalSearch.CustomAction") + """
                { "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-000000000031", "attributes": { "name": "Prevent importing duplicate contact",
                  "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000001" }, "sdkmessagefilterid": { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000021" } } },
                { "logicalName": "duplicaterule", "id": "00000000-0000-0000-0000-000000000041", "attributes": { "name": "Vellavia DuplicateDetectionPlus contact to contact DeDupe rule",
                  "baseentityname": "contact", "matchingentityname": "contact", "statecode": { "option": 1 }, "statuscode": { "option": 2 } } },
                """;
            // SetState deactivates the configuration (state 1). Delete and Update send a target
            // carrying only the id, and Update adds the global search flag set to false.
            var inputs = message == "SetStateDynamicEntity" ? SetState("vellavia_dedupeplusconfiguration", 1) : "{ \"Target\": { \"logicalName\": \"vellavia_dedupeplusconfiguration\", \"id\": \"00000000-0000-0000-0000-0000000000d1\""
                + (message == "Update" ? ", \"attributes\": { \"vellavia_globalsearchenabled\": false }" : "") + " } }";

            // The contact metadata already holds the duplicate-detected field, so the All check
            // below can see whether it was removed.
            var result = Run("ConfigurationHandler", message, inputs, records, Contact.Replace("FIELDS", ", \"vellavia_duplicatedetectedid\": \"String\""));

            Assert.Null(result.Error);
            // Every row, including the Update that only turns global search off, must strip all
            // custom actions from the contact ribbon.
            Assert.DoesNotContain("<CustomAction ", Ribbon(result).GetAttributeValue<string>("ribbondiffxml"));
            Assert.True(PublishAllRequired(result));
            // All is true once the field is gone. That is expected for Delete and SetState, while
            // Update must keep the field.
            Assert.Equal(all, result.Context.GetEntityMetadataByName("contact").Attributes.All(a => a.LogicalName != "vellavia_duplicatedetectedid"));
            // The sequence order is asserted too: the step is deleted before the duplicate rule,
            // and Update deletes nothing.
            Assert.Equal(all ? new[] { "sdkmessageprocessingstep", "duplicaterule" } : new string[0], result.Changes.Deleted.Select(d => d.LogicalName));
        }

        // a custom entity's merge: the unmerge step, the "Merged Into" relationship and its lookup, the Merge+ button
        [Theory]
        [InlineData("Delete")]
        [InlineData("SetStateDynamicEntity")]
        public void EntityMergeConfigHandlerRemovesMerge(string message)
        {
            // The active merge configuration comes first so it becomes the Delete pre-image, and
            // its vellavia_name selects the entity. The unmerge step is bound to plug-in type
            // ...03, the UnmergePlugin entry in Registration.
            var records = """
                { "logicalName": "vellavia_entitymergeconfiguration", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_name": "vellavia_thing", "statecode": { "option": 0 } } },
                { "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-000000000031", "attributes": { "name": "Unmerge vellavia_thing",
                  "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000003" } } },
                """ + RibbonInSolution.Replace("ENTITY", "vellavia_thing").Replace("ACTION", "vellavia.vellavia_thing.MergePlus.CustomAction");
            // Delete targets the merge configuration by id; SetState deactivates it with state 1.
            var inputs = message == "Delete" ? "{ \"Target\": { \"logicalName\": \"vellavia_entitymergeconfiguration\", \"id\": \"00000000-0000-0000-0000-0000000000d1\" } }" : SetState("vellavia_entitymergeconfiguration", 1);
            // A lookup from vellavia_thing to itself. It is listed under both one-to-many and
            // many-to-one, so the handler has to drop it from both sides.
            const string relationship = """
                [ { "schemaName": "vellavia_masterid_vellavia_thing", "referencedEntity": "vellavia_thing", "referencedAttribute": "vellavia_thingid", "referencingEntity": "vellavia_thing", "referencingAttribute": "vellavia_masterid" } ]
                """;

            // The custom entity starts with its id, the vellavia_masterid lookup and statecode. It
            // shares metadata id ...61 with the ribboned entity in the solution.
            var result = Run("EntityMergeConfigHandler", message, inputs, records, """
                { "logicalName": "vellavia_thing", "displayName": "Thing", "objectTypeCode": 10001, "metadataId": "00000000-0000-0000-0000-000000000061",
                  "attributes": { "vellavia_thingid": "Uniqueidentifier", "vellavia_masterid": "Lookup", "statecode": "State" }, "oneToMany": RELATIONSHIP, "manyToOne": RELATIONSHIP }
                """.Replace("RELATIONSHIP", relationship));

            Assert.Null(result.Error);
            // Only the unmerge step may be deleted; Assert.Single fails if anything else was
            // deleted.
            Assert.Equal("00000000-0000-0000-0000-000000000031", Assert.Single(result.Changes.Deleted).Id.ToString());
            var thing = result.Context.GetEntityMetadataByName("vellavia_thing");
            // Both relationship lists must be empty once the self-referencing relationship is
            // removed.
            Assert.Empty(thing.OneToManyRelationships.Concat(thing.ManyToOneRelationships));
            // Only the lookup attribute disappears, and the remaining two keep their order.
            Assert.Equal(new[] { "vellavia_thingid", "statecode" }, thing.Attributes.Select(a => a.LogicalName));
            Assert.DoesNotContain("<CustomAction ", Ribbon(result).GetAttributeValue<string>("ribbondiffxml"));
            Assert.True(PublishAllRequired(result));
        }

        // a phone field's standardising: its standardized field, and its steps, or its name in the update step's filter
        // while another phone field of the entity stays
        [Theory]
        [InlineData("Delete", "", "")]
        [InlineData("SetStateDynamicEntity", "telephone2", "Standardize Phone Numbers for contact (Update)")]
        public void PhoneFieldConfigHandlerRemovesStandardizing(string message, string otherField, string updatedStep)
        {
            // The active telephone1 field configuration comes first so it becomes the Delete
            // pre-image. It is followed by its Create step and its Update step, whose filter is
            // telephone1 alone or "telephone1,telephone2". In the second row an active telephone2
            // configuration without an id is appended, so the contact still has another
            // standardised phone field.
            var records = """
                { "logicalName": "vellavia_phonenumberfield", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "telephone1",
                  "vellavia_standardizedattributename": "vellavia_standardizedtelno_telephone1", "statecode": { "option": 0 } } },
                { "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-000000000031", "attributes": { "name": "Standardize Phone Numbers for contact (Create)",
                  "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000004" } } },
                { "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-000000000032", "attributes": { "name": "Standardize Phone Numbers for contact (Update)",
                  "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000004" }, "filteringattributes": "telephone1,OTHER" } },
                """.Replace(",OTHER", otherField == "" ? "" : "," + otherField) + (otherField == "" ? "" : """
                { "logicalName": "vellavia_phonenumberfield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "telephone2", "statecode": { "option": 0 } } },
                """);
            // Delete targets the telephone1 configuration by id; SetState deactivates it.
            var inputs = message == "Delete" ? "{ \"Target\": { \"logicalName\": \"vellavia_phonenumberfield\", \"id\": \"00000000-0000-0000-0000-0000000000d1\" } }" : SetState("vellavia_phonenumberfield", 1);

            // The contact starts with both phone fields and the standardised copy of telephone1.
            var result = Run("PhoneFieldConfigHandler", message, inputs, records, """
                { "logicalName": "contact", "attributes": { "telephone1": "String", "telephone2": "String", "vellavia_standardizedtelno_telephone1": "String" } }
                """);

            Assert.Null(result.Error);
            // Only the standardised field is dropped; telephone1 and telephone2 themselves stay.
            Assert.Equal(new[] { "telephone1", "telephone2" }, result.Context.GetEntityMetadataByName("contact").Attributes.Select(a => a.LogicalName));
            var steps = result.Context.CreateQuery("sdkmessageprocessingstep").ToList();
            // With no other phone field, both steps are removed. While telephone2 is still
            // configured, both steps stay, in their stored order.
            Assert.Equal(updatedStep == "" ? new string[0] : new[] { "Standardize Phone Numbers for contact (Create)", updatedStep }, steps.Select(s => s.GetAttributeValue<string>("name")));
            // The Update step's filter loses telephone1, so "telephone1,telephone2" becomes
            // "telephone2". When updatedStep is empty, no step remains, and the check passes with
            // nothing to test.
            Assert.All(steps.Where(s => s.GetAttributeValue<string>("name") == updatedStep), s => Assert.Equal(otherField, s.GetAttributeValue<string>("filteringattributes")));
        }
    }
}
