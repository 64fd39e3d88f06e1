/*
 * Checks the plug-ins that switch other plug-in steps on or off, along with the step that writes
 * hashes. The store holds plugintype, sdkmessage, sdkmessagefilter and sdkmessageprocessingstep
 * records generated by Step. ErasureConfigPlugin sets the hash steps' state and filtering
 * attributes from an erasure configuration. UserConfigPlugin switches the query interception step.
 * UpdateHashFieldsPlugin hashes fields in an incoming target. Record fragments end in commas so
 * they can be joined inside a records array.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.ConsentManager
{
    // The jobs that switch plug-in steps on and off, and the steps they switch.
    public class StepJobsTests
    {
        /// <summary>
        /// Pads n to the 12-character last group of a GUID, so Id("f1") gives
        /// 00000000-0000-0000-0000-0000000000f1. n has to be hex digits, at most 12 of them, for
        /// the result to parse.
        /// </summary>
        static string Id(string n) => "00000000-0000-0000-0000-" + n.PadLeft(12, '0');

        // A step of a plug-in type on a message, filtered to an entity unless that is null; the ids come from the names.
        static string Step(string plugin, string message, string entity, bool withStep = true)
        {
            // The same names always give the same ids. The plug-in id comes from the length of its
            // name. The message id comes from the hex code of its first letter, so Update ('U',
            // 0x55) gives ...000055. The filter id is "f", then the message id's last two digits,
            // then the entity name's length, so Update on contact gives f557. A null entity adds
            // nothing.
            string pluginId = Id(plugin.Length.ToString()), messageId = Id(((int)message[0]).ToString("x")), filterId = Id("f" + messageId.Substring(34) + entity?.Length);
            var records = $$"""
                { "logicalName": "plugintype", "id": "{{pluginId}}", "attributes": { "typename": "Vellavia.ConsentManager.{{plugin}}" } },
                { "logicalName": "sdkmessage", "id": "{{messageId}}", "attributes": { "name": "{{message}}" } },
                { "logicalName": "sdkmessagefilter", "id": "{{filterId}}", "attributes": { "primaryobjecttypecode": "{{entity}}",
                  "sdkmessageid": { "logicalName": "sdkmessage", "id": "{{messageId}}" } } },
                """;
            // With withStep false, only the type, message and filter records are made. The step id
            // is "5" followed by the filter id's last 11 characters. The step starts in state 1,
            // and a null entity gives a null filter reference.
            return !withStep ? records : records + $$"""
                { "logicalName": "sdkmessageprocessingstep", "id": "{{Id("5" + filterId.Substring(25))}}", "attributes": { "statecode": { "option": 1 },
                  "plugintypeid": { "logicalName": "plugintype", "id": "{{pluginId}}" },
                  "sdkmessageid": { "logicalName": "sdkmessage", "id": "{{messageId}}" },
                  "sdkmessagefilterid": {{(entity == null ? "null" : $$"""{ "logicalName": "sdkmessagefilter", "id": "{{filterId}}" }""")}} } },
                """;
        }

        /// <summary>
        /// Update and Create steps of UpdateHashFieldsPlugin on contact, both starting in state 1.
        /// The tests expect the Update step first in Changes.Updated.
        /// </summary>
        static readonly string HashSteps = Step("UpdateHashFieldsPlugin", "Update", "contact") + Step("UpdateHashFieldsPlugin", "Create", "contact");

        /// <summary>
        /// Escaped so it can sit inside a JSON string value. emailaddress1 is hashed into
        /// vellavia_emailhash and firstname is blanked.
        /// </summary>
        const string HashConfig = """{\"Attributes\":{\"emailaddress1\":{\"__type\":\"Hash:#Vellavia.ConsentManager.ErasureConfig.Attribute\",\"HashField\":\"vellavia_emailhash\"},\"firstname\":{\"__type\":\"Blank:#Vellavia.ConsentManager.ErasureConfig.Attribute\"}},\"Relationships\":{}}""";

        /// <summary>
        /// The pre-image always names contact while the target's vellavia_name varies, which is how
        /// an Update that renames the configuration is presented.
        /// </summary>
        static string ErasureConfig(string message, string config, string name = "contact", string steps = null) => $$"""
            { "plugin": "Vellavia.ConsentManager.ErasureConfigPlugin", "message": "{{message}}", "stage": 20,
              "records": [ {{steps ?? HashSteps}} ],
              "preImages": { "PreImage": { "logicalName": "vellavia_gdprerasureconfiguration", "attributes": { "vellavia_name": "contact" } } },
              "inputs": { "Target": { "logicalName": "vellavia_gdprerasureconfiguration", "attributes": {
                "vellavia_name": "{{name}}", "vellavia_configuration": "{{config}}" } } } }
            """;

        [Fact]
        public void ErasureConfigEnablesTheHashStepsOnTheHashedFields()
        {
            // Creating a configuration with a hashed field enables both steps.
            var result = Scenario.Run(ErasureConfig("Create", HashConfig));

            Assert.Null(result.Error);
            Assert.Equal(2, result.Changes.Updated.Count);
            Assert.All(result.Changes.Updated, step => Assert.Equal(0, step.GetAttributeValue<OptionSetValue>("statecode").Value));
            // The Update step is filtered on the source attribute of the hash, not on the hash
            // field.
            Assert.Equal("emailaddress1", result.Changes.Updated[0]["filteringattributes"]);
            Assert.False(result.Changes.Updated[1].Contains("filteringattributes"));
        }

        [Theory]
        [InlineData("Update", """{\"Attributes\":{\"firstname\":{\"__type\":\"Blank:#Vellavia.ConsentManager.ErasureConfig.Attribute\"}},\"Relationships\":{}}""", "contact", null)]
        [InlineData("Update", HashConfig, "lead", "This entity is not renamable")]
        [InlineData("Create", HashConfig, "lead", "GDPR Erasure is not supported for lead")]
        public void ErasureConfigDisablesTheStepsWithoutHashedFieldsAndRefusesWhatItCannotServe(string message, string config, string name, string error)
        {
            // The lead filters exist with no steps, so a configuration can name lead while no hash
            // step for lead exists.
            var steps = HashSteps + Step("UpdateHashFieldsPlugin", "Update", "lead", false) + Step("UpdateHashFieldsPlugin", "Create", "lead", false);
            // The row that succeeds gets only the contact steps.
            var result = Scenario.Run(ErasureConfig(message, config, name, error == null ? HashSteps : steps));

            // An Update that changes vellavia_name from contact to lead is refused as a rename. A
            // Create for lead is refused as unsupported, even though lead filters exist.
            Assert.Equal(error, result.Error);
            if (error == null)
            {
                Assert.All(result.Changes.Updated, step => Assert.Equal(1, step.GetAttributeValue<OptionSetValue>("statecode").Value));
                // With no hashed field left, both steps return to state 1. The Update step's
                // filtering attributes become the empty string and are not removed.
                Assert.Equal("", result.Changes.Updated[0]["filteringattributes"]);
            }
        }

        [Theory]
        [InlineData("{ \"option\": 888880000 }", 0)]
        [InlineData("{ \"option\": 888880001 }", 1)]
        public void UserConfigSwitchesTheQueryInterceptionStepOnlyWhileAConfigurationFilters(string filter, int expectedState)
        {
            // A null entity leaves the RetrieveMultiple step with no entity filter.
            var steps = Step("RetriveMultipleInterceptionPlugin", "RetrieveMultiple", null);
            // The step is seeded in the opposite state to the one expected, so each case records
            // exactly one update. Replacing "option": 1 touches only the step's statecode.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.UserConfigPlugin", "message": "Update", "stage": 40,
                  "records": [ {{(expectedState == 0 ? steps : steps.Replace("\"option\": 1", "\"option\": 0"))}}
                    { "logicalName": "vellavia_userconsentconfiguration", "attributes": { "statecode": { "option": 0 },
                      "vellavia_filtermarketinglists": {{filter}}, "vellavia_filtererasedrecords": { "option": 888880001 } } } ],
                  "inputs": { "Target": { "logicalName": "vellavia_userconsentconfiguration", "attributes": {} } } }
                """);

            Assert.Null(result.Error);
            var step = Assert.Single(result.Changes.Updated);
            Assert.Equal(expectedState, step.GetAttributeValue<OptionSetValue>("statecode").Value);
            // The status code is the state plus one in both cases: 1 when enabled and 2 when
            // disabled.
            Assert.Equal(expectedState + 1, step.GetAttributeValue<OptionSetValue>("statuscode").Value);
        }

        [Theory]
        [InlineData(null, null, "vellavia_emailhash")]
        [InlineData("PerformingGDPRErasure", null, null)]
        [InlineData(null, 30, null)]
        public void UpdateHashFieldsHashesTheConfiguredFieldsUnlessAnErasureOrAMainOperationCalls(string sharedVariable, int? parentStage, string hashed)
        {
            // Runs at depth 2 under a parent Update. The parent's stage and shared variables are
            // the only things that change between rows.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.UpdateHashFieldsPlugin", "message": "Update", "stage": 20, "depth": 2,
                  "parent": { "message": "Update", "stage": {{parentStage ?? 20}}, "sharedVariables": { {{(sharedVariable == null ? "" : $"\"{sharedVariable}\": true")}} } },
                  "records": [ { "logicalName": "vellavia_gdprerasureconfiguration", "attributes": { "vellavia_name": "contact", "vellavia_configuration": "{{HashConfig}}" } } ],
                  "inputs": { "Target": { "logicalName": "contact", "attributes": { "emailaddress1": "ann@example.com", "firstname": "Ann" } } } }
                """);

            Assert.Null(result.Error);
            var target = (Entity)result.Target;
            // Only the first row hashes. A PerformingGDPRErasure shared variable, or a parent at
            // stage 30, leaves no field ending in hash on the target.
            Assert.Equal(hashed, target.Attributes.Keys.SingleOrDefault(k => k.EndsWith("hash")));
            Assert.Equal("Ann", target["firstname"]);
            if (hashed != null)
            {
                // The e-mail value stays in the target next to its 88-character hash, and the
                // blanked firstname is not touched on update.
                Assert.Equal(88, ((string)target[hashed]).Length);
                Assert.Equal("ann@example.com", target["emailaddress1"]);
            }
        }
    }
}
