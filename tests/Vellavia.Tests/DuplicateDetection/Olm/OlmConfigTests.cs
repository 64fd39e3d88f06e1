/*
 * Runs the OLMConfigHandler plug-in at stage 40 through Scenario.Run, on an organisation seeded
 * with six plug-in types and three processing steps, once for the Create and once for the Delete
 * of a legacy mapping. It then checks the error, which steps remain and the state of step 03.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Olm
{
    public class OlmConfigTests
    {
        [Theory]
        // a new mapping is licensed first, and the licence refuses; a deleted mapping's steps are removed and the import check enabled again
        [InlineData("Create", """, "inputs": { "Target": { "logicalName": "vellavia_legacymapping", "attributes": { "vellavia_legacyentityname": "vellavia_legacycontact", "vellavia_modernentityname": "contact" } } }""",
            "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.", "s1 s2 s3")]
        [InlineData("Delete", """, "inputs": { "Target": { "logicalName": "vellavia_legacymapping", "id": "00000000-0000-0000-0000-0000000000b1" } }, "preImages": { "PreImage": { "logicalName": "vellavia_legacymapping", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "vellavia_legacyentityname": "vellavia_legacycontact", "vellavia_modernentityname": "contact" } } }""",
            null, "s3")]
        public void OlmConfigRegistersTheStepsOfALegacyMapping(string message, string step, string error, string steps)
        {
            // Builds a plugintype record whose id ends in the two given characters; the $$ raw
            // string makes {{...}} the interpolation holes, so single braces stay literal JSON.
            string PluginType(string id, string name) => $$"""{ "logicalName": "plugintype", "id": "00000000-0000-0000-0000-0000000000{{id}}", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.{{name}}" } }""";
            // Builds a processing step that points at a plug-in type by the end of its id; state
            // is its statecode option, so step 03 (seeded with 1) starts disabled while 01 and 02
            // start at 0.
            string Step(string id, string name, string type, int state) => $$"""{ "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-0000000000{{id}}", "attributes": { "name": "{{name}}", """ +
                $$"""  "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-0000000000{{type}}" }, "statecode": { "option": {{state}} } } }""";
            // The placeholders are filled by plain text replacement; STEP starts with a comma, so
            // its inputs and pre-image become further properties after the stage.
            var result = Scenario.Run("""{ "plugin": "Vellavia.DuplicateDetectionPlus.OLM.OLMConfigHandler", "message": "MESSAGE", "stage": 40 STEP, "records": [ RECORDS ] }"""
                .Replace("MESSAGE", message).Replace("STEP", step).Replace("RECORDS", string.Join(", ",
                    PluginType("d1", "DuplicateDetectionAction"), PluginType("d2", "OLM.CreateLegacyRecordHandler"), PluginType("d3", "OLM.UpdateLegacyRecordHandler"),
                    PluginType("d4", "OLM.CreateOrUpdateMasterRecordHandler"), PluginType("d5", "OLM.DeletePreventionHandler"), PluginType("d6", "OLM.MergeVerificationHander"),
                    Step("01", "Create of vellavia_legacycontact", "d2", 0), Step("02", "Delete of contact", "d5", 0), Step("03", "Prevent importing duplicate vellavia_legacycontact", "d1", 1))));

            Assert.Equal(error, result.Error);
            // A GUID string has 36 characters, so Substring(35) keeps only the last one, and id
            // ...000003 becomes "s3"; on Delete only s3 is expected, so steps 01 and 02 must be
            // gone.
            Assert.Equal(steps, string.Join(" ", result.Context.CreateQuery("sdkmessageprocessingstep").AsEnumerable().OrderBy(s => s.Id).Select(s => "s" + s.Id.ToString().Substring(35))));
            // Step 03 must keep statecode 1 when the Create is refused and must be set to 0 by the
            // Delete.
            Assert.Equal(error == null ? 0 : 1, result.Context.CreateQuery("sdkmessageprocessingstep").AsEnumerable().Single(s => s.Id == new Guid("00000000-0000-0000-0000-000000000003")).GetAttributeValue<OptionSetValue>("statecode").Value);
        }
    }
}
