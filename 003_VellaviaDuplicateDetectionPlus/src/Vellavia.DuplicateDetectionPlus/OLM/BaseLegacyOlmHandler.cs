/*
 * Works out which changed fields to write to an existing record and finds the master record a
 * legacy record should attach to, using the duplicate-check message and aggregate FetchXML counts.
 * CalculateMasterUpdate compares an incoming entity with the stored row and passes the changes
 * through ApplyMetadataRestrictions, which shortens over-long text. FindMatchingMaster,
 * GetSourceCountFromProperty and GetOverrideEntity each query the organization service
 * independently and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Metadata;


namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class BaseLegacyOlmHandler : BaseOlmHandler
    {
        /// <summary>
        /// Returns an entity with the same name and Id that holds only the attributes whose
        /// incoming value differs from the stored one, so the result may carry no attributes at
        /// all.
        /// </summary>
        protected Entity CalculateMasterUpdate(IOrganizationService org, Entity entity, MetadataCache metadataCache)
        {
            // Only the columns present on the incoming entity are read back, so the comparison
            // never touches other fields.
            var olm = org.Retrieve(entity.LogicalName, entity.Id, new ColumnSet(entity.Attributes.Select(attr => attr.Key).ToArray()));

            var update = new Entity(entity.LogicalName, entity.Id);
            foreach (KeyValuePair<string, object> attr in entity.Attributes)
            {
                var fieldValue = attr.Value;
                // An attribute missing from the stored row counts as null, so a non-null incoming
                // value for it is always written.
                object otherFieldValue = olm.Contains(attr.Key) ? olm[attr.Key] : null;

                // Multi-select option sets are compared by content, not by reference; if only one
                // side is a collection, the general null and Equals check below decides.
                bool valuesAreOptionSetCollections = fieldValue is DataCollection<OptionSetValue> && otherFieldValue is DataCollection<OptionSetValue>;

                if (valuesAreOptionSetCollections)
                {
                    var encodeOptionSetCollection = fieldValue as DataCollection<OptionSetValue>;
                    var encodeOptionSetCollectionOlm = otherFieldValue as DataCollection<OptionSetValue>;

                    // Sorting by Value before joining means the same options in a different order
                    // compare equal and produce no update.
                    var encode = String.Join<OptionSetValue>(",", encodeOptionSetCollection.OrderBy(o => o.Value));
                    var encodeOlm = String.Join<OptionSetValue>(",", encodeOptionSetCollectionOlm.OrderBy(o => o.Value));
                    if (encode != encodeOlm)
                    {
                        update[attr.Key] = fieldValue;
                    }
                }
                else if ((fieldValue == null) ^ (otherFieldValue == null) || (fieldValue != null && !fieldValue.Equals(otherFieldValue)))
                {
                    update[attr.Key] = fieldValue;
                }
            }
            // Truncation runs after change detection, so a value that differs only beyond the
            // length limit is still written, in shortened form.
            ApplyMetadataRestrictions(update, metadataCache);
            return update;
        }

        /// <summary>
        /// Modifies the given entity in place, trimming string and memo values that exceed the
        /// attribute's MaxLength.
        /// </summary>
        protected void ApplyMetadataRestrictions(Entity entity, MetadataCache metadataCache)
        {
            var emd = metadataCache.GetEntityMetadata(entity.LogicalName);

            // Adjust any field values that are too long
            foreach (var attr in entity.Attributes.ToArray())
            {
                var value = attr.Value;
                string stringValue = value as string;
                if (stringValue != null)
                {
                    var amd = emd.GetAttribute(attr.Key);
                    if (amd is StringAttributeMetadata smd && smd.MaxLength.HasValue && smd.MaxLength.Value < stringValue.Length)
                    {
                        // Keeps MaxLength - 1 characters and adds one ellipsis character, so the
                        // result is exactly MaxLength long; for example a limit of 10 and a
                        // 15-character value give 9 characters plus "…".
                        entity[attr.Key] = stringValue.Substring(0, smd.MaxLength.Value - 1) + "…";
                    }
                    else if (amd is MemoAttributeMetadata mmd && mmd.MaxLength.HasValue && mmd.MaxLength.Value < stringValue.Length)
                    {
                        entity[attr.Key] = stringValue.Substring(0, mmd.MaxLength.Value - 1) + "…";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the master Id whose linked non-Dynamics records are all among the duplicates
        /// found for legacyEntity, along with those duplicate record Ids; returns null with
        /// matchingLegacyRecords left null when nothing qualifies.
        /// </summary>
        protected Guid? FindMatchingMaster(IOrganizationService org, Entity legacyEntity, LegacyMapping legacyMapping, MetadataCache metadataCache, out List<Guid> matchingLegacyRecords)
        {
            matchingLegacyRecords = null;

            // The base entity name packs the entity and the master lookup field into one
            // "OLM:entity:field" string, and an empty BaseEntityId is sent because the record
            // being checked need not exist yet.
            OrganizationRequest request = new OrganizationRequest("vellavia_CheckForDuplicateRecords")
            {
                Parameters =
                {
                {"BaseEntityName", $"OLM:{legacyEntity.LogicalName}:{legacyMapping.MasterFieldName}"},
                {"BaseEntityId", ""},
                {
                    "DirtyFields",
                    Newtonsoft.Json.JsonConvert.SerializeObject(
                        legacyEntity.ToDirtyFieldsForDuplicateCheck(metadataCache))
                },
                {"IncludeDuplicates", true}
                }
            };
            var response = org.Execute(request);
            // Duplicates are parsed only when the count is positive, so the JSON payload is never
            // read for zero matches.
            var duplicateCount = (int)response.Results["DuplicateCount"];
            if (duplicateCount > 0)
            {
                var duplicates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DuplicateGroups>>((string) response.Results["Duplicates"]);

                // Find all groups of records that match a single master, where there is no Dynamics lead.
                var candidateMatches = duplicates
                    .SelectMany(g => g.Duplicates)
                    .Where(d => d.OlmMasterId.HasValue)
                    .GroupBy(d => d.OlmMasterId.Value)
                    .ToList();

                // Maps each accepted master Id to the Ids of the duplicate records pointing to it.
                var dynamicsRecordMatches = new Dictionary<Guid, List<Guid>>();

                foreach (var match in candidateMatches)
                {
                    // Counts records linked to this master, leaving out those whose source
                    // location equals the Dynamics source value; that value is XML-escaped before
                    // it goes into the query text.
                    var countQuery = $@"
                        <fetch aggregate='true'>
                          <entity name='{legacyEntity.LogicalName}'>
                            <attribute name='{legacyMapping.MasterFieldName}' alias='count' aggregate='count' />
                            <filter>
                                <condition attribute='{legacyMapping.MasterFieldName}' operator='eq' value='{match.Key}' />
                                <condition attribute='{legacyMapping.LegacySourceLocationAttrName}' operator='ne' value='{SecurityElement.Escape(Convert.ToString(legacyMapping.DynamicsSourceAttrValue))}' /> 
                            </filter>
                          </entity>
                        </fetch>";

                    var legacyResult = org.RetrieveMultiple(new FetchExpression(countQuery));
                    // A master is accepted only when the number of duplicates grouped under it
                    // equals that count, for example 3 matches against 3 linked non-Dynamics
                    // records; with 2 of 3 it is skipped.
                    if (legacyResult.Entities.Count == 1 && match.Count() == (int) legacyResult.Entities[0].GetAttributeValue<AliasedValue>("count").Value)
                    {
                        dynamicsRecordMatches.Add(match.Key, match.Select(p => p.RecordId).ToList());
                    }
                }

                if (dynamicsRecordMatches.Count >= 1)
                {
                    // Choose the matching master with the most corresponding Dynamics records.
                    var match = dynamicsRecordMatches.OrderByDescending(m => m.Value.Count).First();
                    // Among the accepted masters, the one with the most matched records is
                    // returned.
                    matchingLegacyRecords = match.Value;
                    return match.Key;
                }
            }
            return null;
        }


        /// <summary>
        /// Counts all records whose master lookup holds the same Id as legacyEntity's, with no
        /// source filter; legacyEntity must have an EntityReference in that field, otherwise
        /// reading Id throws.
        /// </summary>
        protected int GetSourceCountFromProperty(IOrganizationService org, Entity legacyEntity, LegacyMapping legacyMapping)
        {
            var countQuery = $@"
                <fetch aggregate='true'>
                    <entity name='{legacyEntity.LogicalName}'>
                    <attribute name='{legacyMapping.MasterFieldName}' alias='count' aggregate='count' />
                    <filter>
                        <condition attribute='{legacyMapping.MasterFieldName}' operator='eq' value='{legacyEntity.GetAttributeValue<EntityReference>(legacyMapping.MasterFieldName).Id}' />
                    </filter>
                    </entity>
                </fetch>";

            // An aggregate fetch returns one row; any other row count is reported as 0.
            var legacyResult = org.RetrieveMultiple(new FetchExpression(countQuery));
            if (legacyResult.Entities.Count == 1)
            {
                return (int)legacyResult.Entities[0].GetAttributeValue<AliasedValue>("count").Value;
            }
            return 0;
        }
        /// <summary>
        /// Finds the single Dynamics-sourced record of logicalName that has the override field set
        /// and whose lookup points to id, reading every updatable column.
        /// </summary>
        protected Entity GetOverrideEntity(IOrganizationService org, MetadataCache metadataCache, string logicalName, LegacyMapping legacyMapping, Guid id)
        {
            // With no override field configured there is nothing to look for, so no query is sent.
            if (string.IsNullOrEmpty(legacyMapping.DynamicsOverrideField))
            {
                return null;
            }

            // All attributes marked valid for update are requested, so the returned record can
            // serve directly as a source of values to write.
            var overrideQuery = new QueryExpression(logicalName)
            {
                ColumnSet = new ColumnSet(metadataCache.GetEntityMetadata(logicalName).Attributes
                    .Where(a => a.IsValidForUpdate != null && a.IsValidForUpdate.Value).Select(a => a.LogicalName).ToArray())
            };

            overrideQuery.Criteria.AddCondition(legacyMapping.DynamicsOverrideField, ConditionOperator.NotNull);
            overrideQuery.Criteria.AddCondition(legacyMapping.LegacySourceLocationAttrName, ConditionOperator.Equal, legacyMapping.DynamicsSourceAttrValue);
            overrideQuery.Criteria.AddCondition(legacyMapping.LookupAttrName, ConditionOperator.Equal, id);

            var dynamicsOverrideResults = org.RetrieveAll(overrideQuery).ToList();
            // More than one such record is a configuration error and stops the operation with a
            // plugin exception rather than picking one.
            if (dynamicsOverrideResults.Count > 1)
            {
                throw new InvalidPluginExecutionException("Duplicate Dynamics source records. Please contact Vellavia support.");
            }
            else if (dynamicsOverrideResults.Count == 1)
            {
                return dynamicsOverrideResults[0];
            }
            else
            {
                return null;
            }

        }

    }
}
