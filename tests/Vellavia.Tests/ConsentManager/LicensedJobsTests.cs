/*
 * Runs licensed plug-ins through Scenario.Run. Each run takes a JSON description of the message,
 * the stage, the stored records and the inputs, and gives back the error text, the outputs and the
 * records it created or updated. No valid licence key is ever supplied. The consent and erasure
 * jobs therefore either leave before the licence check or end at its refusal, and the tests pin
 * the exact messages and check that nothing was written.
 */
using System;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.ConsentManager
{
    // The licence stays in force: no key is made, so the licensed jobs end at its refusal.
    public class LicensedJobsTests
    {
        [Fact]
        public void CheckLicenseKeyAnswersInvalidForAKeyThatDoesNotDecrypt()
        {
            // The key is one the test treats as not decrypting. CheckLicenseKey answers it through
            // its outputs, not with an error.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.ConsentManager.CheckLicenseKeyPlugin", "message": "vellavia_CheckLicenseKey",
                  "inputs": { "LicenseKey": "bm90IGEga2V5" } }
                """);

            Assert.Null(result.Error);
            Assert.False((bool)result.Outputs["Valid"]);
            // An invalid key reports DateTime.MinValue as its expiry, not a null.
            Assert.Equal(DateTime.MinValue, result.Outputs["Expires"]);
        }

        /// <summary>
        /// RECORDS is replaced by nothing or by one licence record with a trailing comma, placed
        /// ahead of the contact. The consent names both a contact and a consentable, so the plug-in
        /// gets past its early exits.
        /// </summary>
        const string Consent = """
            { "plugin": "Vellavia.ConsentManager.CreationOfConsentPlugin", "message": "Create", "stage": 40,
              "records": [ RECORDS
                { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "fullname": "Ann Smith" } } ],
              "inputs": { "Target": { "logicalName": "vellavia_consent", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": {
                "vellavia_consentedcontact": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" },
                "vellavia_relatedconsentableid": { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b1" } } } } }
            """;

        [Theory]
        [InlineData("", "vellavia provenance™ is not currently licensed")]
        [InlineData("""{ "logicalName": "vellavia_provenanceconfig", "attributes": { "vellavia_licensekey": "bm90IGEga2V5" } },""", "vellavia provenance™ license is invalid")]
        public void CreationOfConsentEndsAtTheLicenceRefusal(string licenceRecord, string refusal)
        {
            // With no configuration record, the refusal says the product is not licensed. With a
            // record whose key does not decrypt, it says the licence is invalid.
            var result = Scenario.Run(Consent.Replace("RECORDS", licenceRecord));

            Assert.Equal(refusal, result.Error);
            // The refusal comes before any record is created.
            Assert.Empty(result.Changes.Created);
        }

        [Fact]
        public void CreationOfConsentNeedsTheConsentingPerson()
        {
            // The contact reference is replaced by null and no licence record is seeded. The
            // missing-person error still wins over the licence refusal, so this check runs first.
            var result = Scenario.Run(Consent.Replace("RECORDS", "")
                .Replace("""{ "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" },""", "null,"));

            Assert.Equal("Either the Lead or Contact that is consenting must be supplied", result.Error);
        }

        [Fact]
        public void CreationOfConsentIgnoresAConsentWithoutStatementOrConsentable()
        {
            // There is neither a statement nor vellavia_relatedconsentableid. The plug-in returns
            // without error even with no licence, so this exit comes before the licence check.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.ConsentManager.CreationOfConsentPlugin", "message": "Create",
                  "inputs": { "Target": { "logicalName": "vellavia_consent", "attributes": {
                    "vellavia_consentedcontact": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } } } } }
                """);

            Assert.Null(result.Error);
        }

        [Fact]
        public void PerformGDPRErasureEndsAtTheLicenceRefusalForAnInactivatedContact()
        {
            // A SetState at stage 20 moves the contact to state 1, status 2. The stored
            // configuration would blank firstname, but the licence refusal comes first.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.ConsentManager.PerformGDPRErasurePlugin", "message": "SetState", "stage": 20,
                  "records": [
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "firstname": "Ann" } },
                    { "logicalName": "vellavia_gdprerasureconfiguration", "attributes": { "vellavia_name": "contact",
                      "vellavia_configuration": "{\"Attributes\":{\"firstname\":{\"__type\":\"Blank:#Vellavia.ConsentManager.ErasureConfig.Attribute\"}},\"Relationships\":{}}" } } ],
                  "inputs": { "EntityMoniker": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" },
                    "State": { "option": 1 }, "Status": { "option": 2 } } }
                """);

            Assert.Equal("vellavia provenance™ is not currently licensed", result.Error);
            // Because of the refusal, the contact is not updated and firstname keeps its value.
            Assert.Empty(result.Changes.Updated);
        }
    }
}
