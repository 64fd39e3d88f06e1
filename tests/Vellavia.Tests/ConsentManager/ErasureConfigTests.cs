/*
 * Checks the erasure configuration from end to end. LoadConfig reads a JSON document in which each
 * "__type" tag picks an operation for one attribute or one relationship. The attribute operations
 * blank or hash values when a record is erased and write hashes when it is updated. The
 * relationship operations delete the related records or unlink them through an organization
 * service. The first two tests share the Json constant. The third builds its own in-memory
 * organisation from Host and passes hand-made relationship metadata, so it does not use the
 * configuration.
 */
using System;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.ConsentManager.ErasureConfig.Attribute;
using Vellavia.ConsentManager.ErasureConfig.Relationship;
using Xunit;
using Config = Vellavia.ConsentManager.ErasureConfig.Entity;

namespace Vellavia.Tests.ConsentManager
{
    // The erasure configuration (vellavia_gdprerasureconfiguration.vellavia_configuration) and its operations.
    public class ErasureConfigTests
    {
        /// <summary>
        /// Covers each operation kind. telephone1 is a Hash with no HashField, so its hash has no
        /// separate field to go to, unlike emailaddress1, whose hash goes to vellavia_emailhash.
        /// </summary>
        const string Json = """
            { "Attributes": {
                "firstname": { "__type": "Blank:#Vellavia.ConsentManager.ErasureConfig.Attribute" },
                "emailaddress1": { "__type": "Hash:#Vellavia.ConsentManager.ErasureConfig.Attribute", "HashField": "vellavia_emailhash" },
                "telephone1": { "__type": "Hash:#Vellavia.ConsentManager.ErasureConfig.Attribute" } },
              "Relationships": {
                "contact_tasks": { "__type": "Delete:#Vellavia.ConsentManager.ErasureConfig.Relationship" },
                "contact_customer_accounts": { "__type": "Unlink:#Vellavia.ConsentManager.ErasureConfig.Relationship" } } }
            """;

        /// <summary>
        /// Fills in only the referencing entity and the lookup attribute on it. The relationship
        /// test passes nothing else to Delete and Unlink, so these two are all they get to find the
        /// related records.
        /// </summary>
        static OneToManyRelationshipMetadata Relationship(string entity, string attribute) =>
            new OneToManyRelationshipMetadata { ReferencingEntity = entity, ReferencingAttribute = attribute };

        [Fact]
        public void TheConfigurationNamesAnOperationForEachAttributeAndRelationship()
        {
            var config = Config.LoadConfig(Json);

            Assert.IsType<Blank>(config.Attributes["firstname"]);
            Assert.Equal("vellavia_emailhash", Assert.IsType<Hash>(config.Attributes["emailaddress1"]).HashField);
            // A Hash without a HashField in the JSON still parses, and its HashField is null.
            Assert.Null(Assert.IsType<Hash>(config.Attributes["telephone1"]).HashField);
            Assert.IsType<Delete>(config.Relationships["contact_tasks"]);
            Assert.IsType<Unlink>(config.Relationships["contact_customer_accounts"]);
            // An empty string gives a null configuration, not an exception, so callers have to
            // check for null.
            Assert.Null(Config.LoadConfig(""));
        }

        [Fact]
        public void ErasingBlanksAndHashesAndUpdatingHashesOnlyIntoAnotherField()
        {
            var config = Config.LoadConfig(Json);
            // contact plays the stored record being erased. updated plays the target of an Update
            // message and has no firstname, so the test can show that Blank adds nothing on
            // update.
            var contact = new Entity("contact") { ["firstname"] = "Ann", ["emailaddress1"] = "ann@example.com", ["telephone1"] = "01234 567890" };
            var updated = new Entity("contact") { ["emailaddress1"] = "ann@example.com", ["telephone1"] = "01234 567890" };

            foreach (var attribute in config.Attributes)
            {
                // Each operation runs both ways with the same attribute name: Erase on the stored
                // record and Update on the incoming change.
                attribute.Value.Erase(contact, attribute.Key);
                attribute.Value.Update(updated, attribute.Key);
            }

            Assert.Null(contact["firstname"]);
            Assert.Null(contact["emailaddress1"]);
            // Erasing and updating the same e-mail address give the same hash in
            // vellavia_emailhash, so a hash written on update matches the one left behind by
            // erasure.
            Assert.Equal(updated["vellavia_emailhash"], contact["vellavia_emailhash"]);
            Assert.Equal(88, ((string)contact["vellavia_emailhash"]).Length);
            // With no HashField, erasing overwrites telephone1 in place, while updating leaves the
            // value as it is.
            Assert.NotEqual("01234 567890", contact["telephone1"]);
            Assert.Equal("01234 567890", updated["telephone1"]);
            Assert.False(updated.Contains("firstname"));

            // On update, an empty e-mail address sets the hash field to null instead of hashing
            // the empty string.
            var emptied = new Entity("contact") { ["emailaddress1"] = "" };
            config.Attributes["emailaddress1"].Update(emptied, "emailaddress1");
            Assert.Null(emptied["vellavia_emailhash"]);
        }

        [Fact]
        public void RelationshipsDeleteOrUnlinkTheRelatedRecords()
        {
            var org = Host.NewOrganisation();
            var contact = new Entity("contact", Guid.NewGuid());
            var other = new EntityReference("contact", Guid.NewGuid());
            // There are two tasks, so a task of the contact can be told from a task of another
            // contact. Both addresses point at the contact and differ only by addressnumber, which
            // tells them apart afterwards.
            org.Initialize(new[]
            {
                contact,
                new Entity("task", Guid.NewGuid()) { ["regardingobjectid"] = contact.ToEntityReference() },
                new Entity("task", Guid.NewGuid()) { ["regardingobjectid"] = other },
                new Entity("account", Guid.NewGuid()) { ["primarycontactid"] = contact.ToEntityReference() },
                new Entity("customeraddress", Guid.NewGuid()) { ["parentid"] = contact.ToEntityReference(), ["addressnumber"] = 1 },
                new Entity("customeraddress", Guid.NewGuid()) { ["parentid"] = contact.ToEntityReference(), ["addressnumber"] = 3 }
            });
            var service = org.GetOrganizationService();

            // Each call gets the contact entity itself and a relationship built by Relationship,
            // with no query of its own.
            new Delete().Erase(service, contact, Relationship("task", "regardingobjectid"));
            new Delete().Erase(service, contact, Relationship("customeraddress", "parentid"));
            new Unlink().Erase(service, contact, Relationship("account", "primarycontactid"));

            // Only the other contact's task is left, so Delete removes by the lookup value and not
            // every task.
            Assert.Equal(other, Assert.Single(org.CreateQuery("task")).GetAttributeValue<EntityReference>("regardingobjectid"));
            // Both addresses referenced the contact, yet the one numbered 1 is expected to remain
            // after the Delete.
            Assert.Equal(1, Assert.Single(org.CreateQuery("customeraddress")).GetAttributeValue<int>("addressnumber"));
            // Unlink keeps the account and clears its primarycontactid lookup.
            Assert.Null(Assert.Single(org.CreateQuery("account")).GetAttributeValue<EntityReference>("primarycontactid"));
        }
    }
}
