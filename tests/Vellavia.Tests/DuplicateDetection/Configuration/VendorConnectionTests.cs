/*
 * Runs the paths that need a licence or a sign-in against the vendor's services as the host
 * provides them, and checks the exact error each plug-in ends with. Each scenario carries either
 * the organisation id that has a saved connection or an id that has none. Each also either seeds
 * the global configuration record or leaves it out, which changes the error a handler reports. The
 * batch sender and sign-in tests then inspect the verification token written to the global
 * configuration or the target. The Collection attribute places these tests in one xUnit
 * collection, so they do not run in parallel with each other.
 */
using System;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Configuration
{
    /// <summary>The configuration handlers and the batch sender, which ask the vendor's licence server (it always
    /// refuses), and the global configuration's sign-in through the vendor's connection and user services.</summary>
    [Collection("VendorServices")]
    public class VendorConnectionTests
    {
        // the organisation with a CRM connection saved in stubs/VendorServices/crmconnections.json
        const string Organisation = "5c1f6a0e-0d3a-4b38-9a54-0f4a5e3f2a11";
        /// <summary>
        /// The message the configuration handlers are expected to give when no global configuration
        /// record is seeded.
        /// </summary>
        const string Unlicensed = "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.";

        /// <summary>
        /// The global configuration fragment. Its trailing comma lets Run place it ahead of
        /// Records; tests that use it as the only record trim the comma off.
        /// </summary>
        const string GlobalConfiguration = """
            { "logicalName": "vellavia_globaldedupeconfiguration", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_username": "user@example.com" } },
            """;

        /// <summary>
        /// Two active dedupe configurations: ...d1 for contact with global search off, and ...d2
        /// for vellavia_thing, which has no merge rule among the seeded records. There is no
        /// trailing comma, because Run puts this last.
        /// </summary>
        const string Records = """
            { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_baseentitytype": "contact",
              "vellavia_matchingentitytype": "contact", "vellavia_globalsearchenabled": false, "statecode": { "option": 0 } } },
            { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d2", "attributes": { "vellavia_baseentitytype": "vellavia_thing",
              "vellavia_matchingentitytype": "vellavia_thing", "statecode": { "option": 0 } } }
            """;

        /// <summary>
        /// records defaults to empty, so Run(step) seeds only the two dedupe configurations and no
        /// global configuration.
        /// </summary>
        static HostResult Run(string step, string records = "") =>
            Scenario.Run("{ " + step + ", \"organizationId\": \"" + Organisation + "\", \"records\": [ " + records + Records + " ] }");

        /// <summary>
        /// Each row gives the plug-in, its message and target, the error expected with the global
        /// configuration seeded, and the error expected without it, or null to skip that second
        /// run.
        /// </summary>
        [Theory]
        [InlineData("ConfigurationHandler", "Update", """{ "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d1", "attributes": { "vellavia_globalsearchenabled": true } }""",
            "vellavia duplicare™ is not currently licensed for global search.", Unlicensed)]
        [InlineData("EntityMergeConfigHandler", "Create", """{ "logicalName": "vellavia_entitymergeconfiguration", "attributes": { "vellavia_name": "account" } }""",
            "Your vellavia duplicare™ license doesnt include the ability to merge", Unlicensed)]
        [InlineData("PhoneFieldConfigHandler", "Create", """{ "logicalName": "vellavia_phonenumberfield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "telephone1" } }""",
            "Your vellavia duplicare™ license doesn't include the ability to use standardization", Unlicensed)]
        [InlineData("AzureSenderPlugin", "Create", """{ "logicalName": "vellavia_batchduplicatedetectionjob", "attributes": { "vellavia_deduperuleset": { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d1" } } }""",
            "Your account has not been authorised to use the batch service.", "Solution is not configured. Please complete the configuration section of the vellavia duplicare solution")]
        [InlineData("AzureSenderPlugin", "Create", """{ "logicalName": "vellavia_batchduplicatedetectionjob", "attributes": { "vellavia_deduperuleset": { "logicalName": "vellavia_dedupeplusconfiguration", "id": "00000000-0000-0000-0000-0000000000d2" } } }""",
            "Please make a Merge+ rule for vellavia_thing in order to proceed.", null)]
        public void LicensedJobsEndAtTheLicenceServersRefusal(string plugin, string message, string target, string refusal, string withoutConfiguration)
        {
            // A JSON member list, not an object: Run wraps it in braces and adds the organisation
            // id and the records.
            var step = "\"plugin\": \"Vellavia.DuplicateDetectionPlus." + plugin + "\", \"message\": \"" + message + "\", \"inputs\": { \"Target\": " + target + " }";

            // The first run seeds the global configuration ahead of the two dedupe configurations.
            var result = Run(step, GlobalConfiguration);
            Assert.Equal(refusal, result.Error);
            // A run ending in any of these errors must create no record.
            Assert.Empty(result.Changes.Created);

            if (withoutConfiguration != null)
            {
                // Without the global configuration, the handlers fail with the unlicensed message
                // and the batch sender with its not-configured message.
                Assert.Equal(withoutConfiguration, Run(step).Error);
            }
        }

        /// <summary>
        /// The organisation with a saved connection posts without error. The other id fails with
        /// the contact error, followed by the exception's text.
        /// </summary>
        [Theory]
        [InlineData(Organisation, null)]
        [InlineData("00000000-0000-0000-0000-0000000000b9", "Error contacting Vellavia to process batch job. Please wait a few minutes and try again. Exception: ")]
        public void AzureSenderPostsOtherBatchActionsToTheVendor(string organisation, string error)
        {
            // GLOBAL becomes the global configuration with its trailing comma trimmed, since it is
            // the only record. The target is an Update moving a batch job to status 2.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.AzureSenderPlugin", "message": "Update", "organizationId": "ORG", "records": [ GLOBAL ],
                  "inputs": { "Target": { "logicalName": "vellavia_batchduplicatedetectionjob", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "statuscode": { "option": 2 } } } } }
                """.Replace("ORG", organisation).Replace("GLOBAL", GlobalConfiguration.Trim().TrimEnd(',')));

            if (error == null)
            {
                Assert.Null(result.Error);
            }
            else
            {
                // StartsWith is used because the message ends with the exception's own text.
                Assert.StartsWith(error, result.Error);
            }
            // a new verification token for the vendor's call back
            var updated = Assert.Single(result.Changes.Updated);
            // Whether or not the post fails, the only recorded update is to the global
            // configuration.
            Assert.Equal("vellavia_globaldedupeconfiguration", updated.LogicalName);
            // The new token must parse as a GUID.
            Assert.True(Guid.TryParse(updated.GetAttributeValue<string>("vellavia_verificationtoken"), out _));
        }

        /// <summary>
        /// The rows cover: a sign-in on the organisation with a saved connection; an id with no
        /// connection, whose error embeds the generated token; a Create while a global
        /// configuration already exists; an Update carrying a token and password; and an Update
        /// with a wrong password.
        /// </summary>
        [Theory]
        [InlineData("Create", Organisation, """ "vellavia_username": "user@example.com", "vellavia_password": "secret" """, "", null)]
        [InlineData("Create", "00000000-0000-0000-0000-0000000000b9", """ "vellavia_username": "user@example.com", "vellavia_password": "secret" """, "",
            "Error validating CRM connection. Please check your saved CRM connection details on the Vellavia website. Details: OrganizationId 00000000-0000-0000-0000-0000000000b9, token TOKEN, message: No CRM connection is saved for organisation 00000000-0000-0000-0000-0000000000b9")]
        [InlineData("Create", Organisation, "", GlobalConfiguration, "There is already an existing configuration. Please refresh this page.")]
        [InlineData("Update", Organisation, """ "vellavia_verificationtoken": "T1", "vellavia_password": "secret" """, "", null)]
        [InlineData("Update", Organisation, """ "vellavia_password": "wrong" """, "", "Error validating Vellavia Username & Password. Details: Invalid username or password")]
        public void ValidateCrmConnectionChecksTheConnectionAndTheSignIn(string message, string organisation, string attributes, string records, string error)
        {
            // RECORDS is either empty or the global configuration with its comma trimmed. The
            // pre-image supplies the stored user name to the Update rows.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionPlugin", "message": "MESSAGE", "organizationId": "ORG", "records": [ RECORDS ],
                  "inputs": { "Target": { "logicalName": "vellavia_globaldedupeconfiguration", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { ATTRIBUTES } } },
                  "preImages": { "PreImage": { "logicalName": "vellavia_globaldedupeconfiguration", "attributes": { "vellavia_username": "user@example.com" } } } }
                """.Replace("MESSAGE", message).Replace("ORG", organisation).Replace("RECORDS", records.Trim().TrimEnd(',')).Replace("ATTRIBUTES", attributes));

            // The target is read after the run, so the token is whatever value the plug-in left on
            // it.
            var target = (Entity)result.Target;
            var token = target.GetAttributeValue<string>("vellavia_verificationtoken");
            // TOKEN in the expected error is filled in from that token. A null error expects the
            // run to succeed, since error?.Replace then yields null.
            Assert.Equal(error?.Replace("TOKEN", token), result.Error);
            if (error == null)
            {
                // the token the vendor accepted is marked received
                Assert.Equal(token, target.GetAttributeValue<string>("vellavia_verificationtokenreceived"));
                // A received date must be set alongside the received token.
                Assert.NotNull(target.GetAttributeValue<DateTime?>("vellavia_verificationtokenreceiveddate"));
            }
        }
    }
}
