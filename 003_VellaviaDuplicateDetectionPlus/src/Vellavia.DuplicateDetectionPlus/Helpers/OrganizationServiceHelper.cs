/*
 * Helpers that copy field values between Dataverse entity types using the system's attribute maps,
 * turn merge results and plugin images into entities, read configuration records, and create or
 * merge records. Most paths start by looking up entity metadata in the MetadataCache. One path
 * reads attributemap rows through GetMappingDetails and hands them to MapEntity, which sends each
 * value through ImplicitTypeMapping. Another takes the best-guess master returned by the
 * merge-details action and turns its row dictionary into an Entity. The class holds no fields, so
 * every method gets the service and cache it needs as arguments.
 */
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Vellavia.DuplicateDetectionPlus.Helpers
{
    public static class OrganizationServiceHelper
    {
        /// <summary>
        /// Builds an unsaved entity holding the form defaults from metadata: each boolean gets its
        /// DefaultValue, and each option set gets its DefaultFormValue only if that value is one of
        /// its own options. The service argument is not used for this.
        /// </summary>
        public static Entity CreateDefaultInstance(this IOrganizationService org, MetadataCache metadataCache, string logicalName)
        {
            var defaults = new Entity(logicalName);
            var em = metadataCache.GetEntityMetadata(logicalName);
            foreach (var attr in em.Attributes.OfType<BooleanAttributeMetadata>())
            {
                defaults[attr.LogicalName] = attr.DefaultValue;
            }
            // EnumAttributeMetadata also covers the state and status attributes, so a default form
            // value here can already set statecode. The check below then leaves that value in
            // place.
            foreach (var attr in em.Attributes.OfType<EnumAttributeMetadata>().Where(a => a.DefaultFormValue.HasValue && a.OptionSet.Options.Any(opt => opt.Value == a.DefaultFormValue)))
            {
                defaults[attr.LogicalName] = new OptionSetValue(attr.DefaultFormValue.Value);
            }
            if (!defaults.Attributes.ContainsKey("statecode"))
            {
                // The first status attribute is used. Its options are filtered to those belonging
                // to state 0, and the first of them becomes the statuscode. If no status option
                // belongs to state 0, neither field is set.
                var statusAttr = em.Attributes.OfType<StatusAttributeMetadata>().FirstOrDefault();
                if (statusAttr != null)
                {
                    var activeDefaults = statusAttr.OptionSet.Options.OfType<StatusOptionMetadata>().Where(o => o.State.HasValue && (int)o.State == 0).ToList();
                    if (activeDefaults.Any())
                    {
                        defaults["statecode"] = new OptionSetValue(0);
                        defaults["statuscode"] = new OptionSetValue(activeDefaults[0].Value.Value);
                    }
                }
            }

            return defaults;
        }

        /// <summary>
        /// Reads the attribute mappings defined for a source-to-target entity map. Each row is kept
        /// only if its target field exists in the target's metadata and can be written on update or
        /// on create. Rows naming a field the target lacks are dropped, because SingleOrDefault
        /// then yields null and both checks fail.
        /// </summary>
        public static List<Entity> GetMappingDetails(this IOrganizationService org, MetadataCache metadataCache, string sourceEntityType, string targetEntityType)
        {
            QueryExpression attributeQuery = new QueryExpression("attributemap");
            attributeQuery.ColumnSet = new ColumnSet("sourceattributename", "targetattributename");
            // The inner join to entitymap restricts attributemap rows to the one map whose source
            // and target entity names match the arguments.
            var entMapLink = new LinkEntity("attributemap", "entitymap", "entitymapid", "entitymapid", JoinOperator.Inner);
            entMapLink.EntityAlias = targetEntityType + "_originatinglead";
            entMapLink.LinkCriteria.AddCondition("sourceentityname", ConditionOperator.Equal, sourceEntityType);
            entMapLink.LinkCriteria.AddCondition("targetentityname", ConditionOperator.Equal, targetEntityType);
            attributeQuery.LinkEntities.Add(entMapLink);
            var targetMeta = metadataCache.GetEntityMetadata(targetEntityType);
            var mappings = new List<Entity>();
            foreach (var mapping in org.RetrieveMultiple(attributeQuery).Entities)
            {
                var activeTargetField = targetMeta.Attributes.SingleOrDefault(a => a.LogicalName == mapping.GetAttributeValue<string>("targetattributename"));
                if (((activeTargetField?.IsValidForUpdate == true) ? true : (activeTargetField?.IsValidForCreate == true ? true : false)))
                {
                    mappings.Add(mapping);
                }
            }
            return mappings;
        }

        /// <summary>
        /// Fills an existing target entity from a loose dictionary of source values. It retrieves
        /// the mappings first and then delegates to the overload that takes them.
        /// </summary>
        public static void MapEntity(this IOrganizationService org, MetadataCache metadataCache, string sourceEntityType, Entity targetEntity, IDictionary<string, object> values)
        {
            var mappings = GetMappingDetails(org, metadataCache, sourceEntityType, targetEntity.LogicalName);
            MapEntity(org, metadataCache, sourceEntityType, targetEntity, values, mappings);
        }

        /// <summary>
        /// Only mappings whose source attribute is a key in values are applied, so fields left out
        /// of the dictionary keep whatever the target already holds. A key that is present with a
        /// null value writes null.
        /// </summary>
        public static void MapEntity(this IOrganizationService org, MetadataCache metadataCache, string sourceEntityType, Entity targetEntity, IDictionary<string, object> values, List<Entity> mappings)
        {
            foreach (var mapping in mappings)
            {
                var sourceAttrName = mapping.GetAttributeValue<string>("sourceattributename");
                var destinationAttrName = mapping.GetAttributeValue<string>("targetattributename");
                object val;
                if (values.TryGetValue(sourceAttrName, out val))
                {
                    targetEntity[destinationAttrName] = ImplicitTypeMapping(metadataCache, sourceEntityType, sourceAttrName, values, targetEntity.LogicalName, destinationAttrName, val);
                }
            }
        }

        /// <summary>
        /// Mappings are looked up in the source-to-target direction first. If none exist, the
        /// reverse map (target to source) is loaded and read backwards, so one configured map can
        /// serve both directions.
        /// </summary>
        public static Entity MapEntity(this IOrganizationService org, MetadataCache metadataCache, Entity sourceEntity, string targetEntityType)
        {
            bool inverted = false;
            var mappings = GetMappingDetails(org, metadataCache, sourceEntity.LogicalName, targetEntityType);
            if (!mappings.Any())
            {
                //Try inverting
                inverted = true;
                mappings = GetMappingDetails(org, metadataCache, targetEntityType, sourceEntity.LogicalName);
            }

            return MapEntity(org, metadataCache, sourceEntity, targetEntityType, mappings, inverted);
        }

        /// <summary>
        /// Produces a new, unsaved entity of targetEntityType. When inverted is true, each mapping
        /// row's targetattributename names the source field and its sourceattributename names the
        /// destination. For example, a lead-to-contact map used in inverted mode copies contact
        /// fields back onto a lead.
        /// </summary>
        public static Entity MapEntity(this IOrganizationService org, MetadataCache metadataCache, Entity sourceEntity, string targetEntityType, List<Entity> mappings, bool inverted = false)
        {
            var targetMeta = metadataCache.GetEntityMetadata(targetEntityType);
            var target = new Entity(targetEntityType);
            var srcAttrFieldName = inverted ? "targetattributename" : "sourceattributename";
            var dstAttrFieldName = inverted ? "sourceattributename" : "targetattributename";

            // Mappings whose source field is absent from the source entity are skipped before any
            // value is read, so the indexer below never hits a missing key.
            foreach (var mapping in mappings.Where(m => sourceEntity.Contains(m.GetAttributeValue<string>(srcAttrFieldName))))
            {
                var srcAttr = mapping.GetAttributeValue<string>(srcAttrFieldName);
                var dstAttr = mapping.GetAttributeValue<string>(dstAttrFieldName);
                // The target's primary id is never written, so the new entity keeps no id copied
                // from the source.
                if (dstAttr == targetMeta.PrimaryIdAttribute)
                    continue;
                var value = sourceEntity[srcAttr];
                target[dstAttr] = ImplicitTypeMapping(metadataCache, sourceEntity.LogicalName, srcAttr, sourceEntity.Attributes.ToDictionary(a => a.Key, a => a.Value), targetEntityType, dstAttr, value);
            }

            // State and status are copied straight across only when no mapping already set them
            // and the source actually has them. Each value still goes through ImplicitTypeMapping.
            var statusFields = new List<string> { "statecode", "statuscode" };
            foreach (var statusField in statusFields)
            {
                if (target.Attributes.ContainsKey(statusField) || !sourceEntity.Attributes.ContainsKey(statusField))
                    continue;

                var value = sourceEntity[statusField];
                target[statusField] = ImplicitTypeMapping(metadataCache, sourceEntity.LogicalName, statusField, sourceEntity.Attributes.ToDictionary(a => a.Key, a => a.Value), targetEntityType, statusField, value);
            }

            return target;
        }

        /// <summary>
        /// Returns value unchanged except in one case. When a Guid comes from a uniqueidentifier
        /// field on the source and lands on a lookup on the target, it becomes an EntityReference
        /// to the source entity type, named from the source's primary name field. For example, a
        /// source record's own id written into a lookup on the target becomes a reference back to
        /// that source record.
        /// </summary>
        static object ImplicitTypeMapping(MetadataCache metadataCache, string sourceEntityType, string srcAttr, IDictionary<string, object> sourceValues, string targetEntityType, string dstAttr, object value)
        {
            if (value is Guid)
            {
                //Check if Guid -> Lookup
                var sourceEm = metadataCache.GetEntityMetadata(sourceEntityType);
                var targetEm = metadataCache.GetEntityMetadata(targetEntityType);
                if (sourceEm.GetAttribute(srcAttr).AttributeType == AttributeTypeCode.Uniqueidentifier && targetEm.GetAttribute(dstAttr).AttributeType == AttributeTypeCode.Lookup)
                {
                    object name;
                    // If the primary name value is not in sourceValues, name stays null and the
                    // reference is built without a name.
                    sourceValues.TryGetValue(sourceEm.PrimaryNameAttribute, out name);
                    return new EntityReference(sourceEntityType, (Guid)value) { Name = (string)name };
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the first global dedupe configuration record with the listed columns, or null
        /// when none exists. When several exist, the first one returned by the query is used.
        /// </summary>
        public static Entity GetGlobalConfig(this IOrganizationService org)
        {
            string query = @"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='false'>
                              <entity name='vellavia_globaldedupeconfiguration'>
                                <attribute name='vellavia_globaldedupeconfigurationid' />
                                <attribute name='vellavia_username' />
                                <attribute name='vellavia_password' />
                                <attribute name='vellavia_authentication' />
                                <attribute name='vellavia_publishallrequired' />
                                <attribute name='vellavia_globalsearchformat' /> 
                                <attribute name='vellavia_dataprocessinglocation' />
                              </entity> 
                            </fetch>";

            var configs = org.RetrieveMultiple(new FetchExpression(query));
            return configs.Entities.Any() ? configs[0] : null;
        }

        /// <summary>
        /// Converts an entity into a plain dictionary of primitive or anonymous values for the
        /// duplicate check. It walks the entity's metadata rather than its attribute bag, so any
        /// attribute that has no metadata entry is dropped. Attributes that are present but null
        /// stay in as null.
        /// </summary>
        public static Dictionary<string, object> ToDirtyFieldsForDuplicateCheck(this Entity entity, MetadataCache metadataCache)
        {
            var em = metadataCache.GetEntityMetadata(entity.LogicalName);
            var dirtyFields = new Dictionary<string, object>();

            foreach (var attributeMetadata in em.Attributes)
            {
                if (entity.Attributes.ContainsKey(attributeMetadata.LogicalName))
                {
                    if (entity[attributeMetadata.LogicalName] == null)
                    {
                        dirtyFields[attributeMetadata.LogicalName] = null;
                    }
                    else if (attributeMetadata is LookupAttributeMetadata)
                    {
                        var originalValue = entity.GetAttributeValue<EntityReference>(attributeMetadata.LogicalName);
                        // A lookup becomes a one-element array of objects with id, name and
                        // entityType, not a bare id.
                        dirtyFields[attributeMetadata.LogicalName] = new[] { new { id = originalValue.Id, name = originalValue.Name, entityType = originalValue.LogicalName } };
                    }
                    else if (attributeMetadata.AttributeTypeName.Value == "MultiSelectPicklistType")
                    {
                        // This test must come before the EnumAttributeMetadata branch.
                        // Multi-select metadata derives from EnumAttributeMetadata, and that
                        // branch's cast to OptionSetValue would not match an
                        // OptionSetValueCollection. The selected options become an int array.
                        dirtyFields[attributeMetadata.LogicalName] = ((OptionSetValueCollection)entity[attributeMetadata.LogicalName]).Select(osv => osv.Value).ToArray();
                    }
                    else if (attributeMetadata is EnumAttributeMetadata)
                    {
                        var originalValue = entity.GetAttributeValue<OptionSetValue>(attributeMetadata.LogicalName);
                        dirtyFields[attributeMetadata.LogicalName] = originalValue.Value;
                    }
                    else if (attributeMetadata is MoneyAttributeMetadata)
                    {
                        var originalValue = entity.GetAttributeValue<Money>(attributeMetadata.LogicalName);
                        // Money is reduced to its decimal amount.
                        dirtyFields[attributeMetadata.LogicalName] = originalValue.Value;
                    }
                    else
                    {
                        dirtyFields[attributeMetadata.LogicalName] = entity[attributeMetadata.LogicalName];
                    }
                }
            }

            return dirtyFields;
        }

        /// <summary>
        /// Builds an entity from the best-guess master's attribute rows. Rows are kept only when
        /// they name an attribute that is valid for update. Other keys, including read-only or
        /// unknown ones, are skipped without error. The id is set only when existingId has a value.
        /// </summary>
        public static Entity ConvertDictionaryToEntity(IOrganizationService org, MetadataCache metadataCache, MergeRuleMaster bestGuessMaster, string logicalName, Guid? existingId)
        {
            var em = metadataCache.GetEntityMetadata(logicalName);
            var entity = new Entity(logicalName);
            if (existingId.HasValue)
            {
                entity.Id = existingId.Value;
            }

            foreach (var row in bestGuessMaster.Rows)
            {
                var attribute = row.Key;
                var value = row.Value;
                var foundAttributeMetadata = em.Attributes.Where(a => a.IsValidForUpdate.HasValue && a.IsValidForUpdate.Value).FirstOrDefault(a => a.LogicalName == row.Key);
                if(foundAttributeMetadata == null)
                {
                    continue;
                }
                try
                {
                    var atType = foundAttributeMetadata.GetAttributeType();

                    // A client-side reference array is reduced to its first element's
                    // EntityReference. Any further items are ignored.
                    if (value is ClientEntityReference[] items)
                    {
                        value = items[0].ToEntityReference();
                    }
                    else if (value != null && !atType.IsAssignableFrom(value.GetType()))
                    {
                        //Convert from string to guid
                        if (value is string valueStr && atType == typeof(Guid))
                        {
                            value = new Guid(valueStr);
                        }
                        else if(value is int valueInt && atType ==typeof(OptionSetValue)){
                            value = new OptionSetValue(valueInt);
                        }
                        else
                        {
                            // Any other mismatch falls back to Convert.ChangeType, which throws
                            // for pairs it cannot convert. That failure is caught below.
                            value = Convert.ChangeType(value, atType);
                        }
                    }

                    entity[attribute] = value;
                }
                catch (Exception ex)
                {
                    // Raise a new exception 
                    var message = string.Format("Error parsing data {0} {1} for attribute {2}", value.GetType(), value, attribute);
                    foreach(var pType in value.GetType().GetProperties())
                    {
                        var pVal = pType.GetValue(value);
                        message += "\r\n" + pType.Name + ": " + pVal?.ToString();
                    }

                    throw new ApplicationException(message, ex);
                }
            }

            return entity;
        }

        /// <summary>
        /// Maps source onto target's type, then loads the live target record with just the mapped
        /// columns. It overlays each updatable mapped value and returns that retrieved record, so
        /// the result also carries the retrieved values that were not replaced.
        /// </summary>
        public static Entity MapEntityWithUpdates(this Entity target, IOrganizationService org, MetadataCache metadataCache, Entity source)
        {
            var updateEntity = MapEntity(org, metadataCache, source, target.LogicalName);
            // The ColumnSet comes from the mapped entity's attribute names, so only fields that
            // the mapping produced are read back.
            target = org.Retrieve(target.LogicalName, target.Id, new ColumnSet(updateEntity.Attributes.Select(a => a.Key).ToArray()));
            var em = metadataCache.GetEntityMetadata(target.LogicalName);
            foreach (var attrMeta in em.Attributes.Where(a => a.IsValidForUpdate.HasValue && a.IsValidForUpdate.Value))
            {
                if (updateEntity.Attributes.ContainsKey(attrMeta.LogicalName))
                {
                    var currentValue = target.GetAttributeValue<object>(attrMeta.LogicalName);
                    var proposedValue = updateEntity[attrMeta.LogicalName];
                    if (currentValue != proposedValue)
                    {
                        target[attrMeta.LogicalName] = proposedValue;
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// Asks the multi-record merge-details action for a best-guess master across recordIds,
        /// passing the pending changes as dirty fields. The result is converted into an entity with
        /// no id. When creating, RecordId is left null because the dirty record does not exist yet.
        /// </summary>
        public static Entity CalculateBestGuessMaster(this IOrganizationService org, IPluginExecutionContext context, IOrganizationService systemOrg, MetadataCache metadataCache, LegacyMapping mapping, Entity dirtyEntity, List<Guid> recordIds, bool inCreate = false, Entity overrideEntity = null)
        {
            var logicalName = mapping.LegacyLogicalName;
            var dirtyFields = new DirtyFields();
            if (dirtyEntity != null)
            {
                dirtyFields.RecordId = inCreate ? new Guid?() : dirtyEntity.Id;
                dirtyFields.Values = dirtyEntity.Attributes.ToDictionary(attr => attr.Key, attr => attr.Value);
            }
            var bestGuessResults = new MultiRecordMergeDetailsAction().GetMultiRecordMergeDetails(context, org, systemOrg, metadataCache, logicalName, context.UserId, recordIds.ToArray(), null, null, dirtyFields, false, true);
            var BestGuessMaster = ConvertDictionaryToEntity(org, metadataCache, bestGuessResults.BestGuessMaster, logicalName, null);

            // The mapping's override field names a text field on overrideEntity that holds a
            // semicolon-separated list of attribute names. Each named attribute is copied from
            // overrideEntity onto the result, and is written as null if overrideEntity lacks it.
            // For example, "firstname;;lastname;" copies two fields, because empty entries are
            // skipped.
            if (overrideEntity != null && !string.IsNullOrEmpty(mapping.DynamicsOverrideField))
            {
                var overrideFields = overrideEntity.GetAttributeValue<string>(mapping.DynamicsOverrideField);
                if (!string.IsNullOrEmpty(overrideFields))
                {
                    foreach (var overrideField in overrideFields.Split(';').Where(f=>!string.IsNullOrEmpty(f)))
                    {
                        object value = null;
                        overrideEntity.Attributes.TryGetValue(overrideField, out value);
                        BestGuessMaster[overrideField] = value;
                    }
                }
            }
            return BestGuessMaster;
        }

        /// <summary>
        /// Builds a sparse update for currentEntity from a legacy record. It holds only the
        /// currentEntity's id plus the updatable mapped fields that are missing from the stored
        /// record or differ from it, so unchanged values are left out of the update.
        /// </summary>
        public static Entity ConvertToEntityType(this Entity legacyEntity, IOrganizationService org, MetadataCache metadataCache, Entity currentEntity)
        {
            var updateEntity = MapEntity(org, metadataCache, legacyEntity, currentEntity.LogicalName);
            var target = org.Retrieve(currentEntity.LogicalName, currentEntity.Id, new ColumnSet(updateEntity.Attributes.Select(a => a.Key).ToArray()));
            Entity result = new Entity(currentEntity.LogicalName, currentEntity.Id);
            var em = metadataCache.GetEntityMetadata(currentEntity.LogicalName);
            foreach (var attrMeta in em.Attributes.Where(a => a.IsValidForUpdate.HasValue && a.IsValidForUpdate.Value))
            {
                if (updateEntity.Attributes.ContainsKey(attrMeta.LogicalName))
                {
                    // Fields with no stored value are not returned by Retrieve, so their absence
                    // means the mapped value is new and is always included.
                    if (!target.Attributes.ContainsKey(attrMeta.LogicalName))
                    {
                        result[attrMeta.LogicalName] = updateEntity[attrMeta.LogicalName];
                    }
                    else
                    {
                        var currentValue = target[attrMeta.LogicalName];
                        var proposedValue = updateEntity[attrMeta.LogicalName];
                        if (!currentValue.Equals(proposedValue))
                        {
                            result[attrMeta.LogicalName] = proposedValue;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Recomputes the best-guess master for every legacy record whose master lookup points at
        /// thisMaster. A changed id is added when add is true and removed when add is false. If no
        /// legacy record currently points at the master, it returns null without applying the
        /// change. It also returns null when removing the change leaves the list empty.
        /// </summary>
        public static Entity RecalculateLegacyGroup(IOrganizationService org, IPluginExecutionContext context, IOrganizationService systemOrg, MetadataCache metadataCache, LegacyMapping legacyMapping, Entity dirtyLegacy, Guid thisMaster, Guid? changedId = null, bool? add = null, Entity overrideEntity = null)
        {
            var query = new QueryExpression(legacyMapping.LegacyLogicalName);
            query.Criteria.AddCondition(new ConditionExpression(legacyMapping.MasterFieldName, ConditionOperator.Equal, thisMaster));
            var legacy = org.RetrieveAll(query).ToList();
            if (legacy.Any())
            {
                var legacyIds = legacy.Select(r => r.Id).ToList();
                if (add.HasValue && changedId.HasValue)
                {
                    if (add == true)
                    {
                        legacyIds.Add(changedId.Value);
                    }
                    else
                    {
                        // List.Remove removes only the first matching id. An id that is not in the
                        // list leaves the list unchanged.
                        legacyIds.Remove(changedId.Value);
                    }
                }

                if (legacyIds.Any())
                {
                    return org.CalculateBestGuessMaster(context, systemOrg, metadataCache, legacyMapping, dirtyLegacy, legacyIds, false, overrideEntity);
                }
            }

            return null;
        }

        /// <summary>
        /// Merges one subordinate record into a target record by sending the serialized merge
        /// settings as the JsonString parameter of the vellavia_MultiRecordMerge message.
        /// Exclusions are ignored for this merge.
        /// </summary>
        public static void MergeRecords(this IOrganizationService org, string logicalName, Guid target, Guid subordinate)
        {
            var mergeInstance = new MergeRuleMaster
            {
                LogicalName = logicalName,
                RecordId = target,
                SubordinateIds = new Guid[] { subordinate },
                IgnoreExclusions = true
            };
            var mergeReq = new OrganizationRequest("vellavia_MultiRecordMerge");
            mergeReq.Parameters["JsonString"] = JsonConvert.SerializeObject(mergeInstance);
            org.Execute(mergeReq);
        }

        /// <summary>
        /// Loads one legacy mapping configuration by its id and wraps it. Retrieve fails if no
        /// record has that id.
        /// </summary>
        public static LegacyMapping GetLegacyMapping(this IOrganizationService org, Guid id)
        {
            var mapping = org.Retrieve("vellavia_legacymapping", id, new ColumnSet(
                "vellavia_legacyentityname",
                "vellavia_modernentityname",
                "vellavia_masterrecordlookupname",
                "vellavia_sourcelocationfield",
                "vellavia_dynamicssourcelocationfieldvalue",
                "vellavia_parentlegacymapping",
                "vellavia_parentlegacylookupfield",
                "vellavia_masterparentlookupfield",
                "vellavia_legacysourceidfield",
                "vellavia_dynamicsoverriddenfields"));
            return new LegacyMapping(mapping);
        }

        /// <summary>
        /// Finds the single active legacy mapping whose legacy or modern entity name matches
        /// logicalName. Finding zero matches, or more than one, stops the plugin with an error
        /// telling the user what to do.
        /// </summary>
        public static LegacyMapping GetLegacyMapping(this IOrganizationService org, String logicalName)
        {
            var query = new QueryExpression("vellavia_legacymapping");
            query.ColumnSet = new ColumnSet("vellavia_legacyentityname",
                "vellavia_modernentityname",
                "vellavia_masterrecordlookupname",
                "vellavia_sourcelocationfield",
                "vellavia_dynamicssourcelocationfieldvalue",
                "vellavia_parentlegacymapping",
                "vellavia_parentlegacylookupfield",
                "vellavia_masterparentlookupfield",
                "vellavia_legacysourceidfield",
                "vellavia_dynamicsoverriddenfields");
            var filter1 = new FilterExpression(LogicalOperator.Or);
            filter1.AddCondition("vellavia_legacyentityname", ConditionOperator.Equal, logicalName);
            filter1.AddCondition("vellavia_modernentityname", ConditionOperator.Equal, logicalName);
            query.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0); // Active
            query.Criteria.AddFilter(filter1);

            var mappings = org.RetrieveAll(query).ToList();

            if (mappings.Count == 0)
            {
                throw new InvalidPluginExecutionException("No legacy mapping configuration found for " + logicalName + ". Create one or remove the plugin step manually.");
            }
            if (mappings.Count > 1)
            {
                throw new InvalidPluginExecutionException("Multiple legacy mapping configurations found for " + logicalName + ". Remove the duplicate configuration entries.");
            }

            return new LegacyMapping(mappings[0]);
        }

        /// <summary>
        /// Returns an entity that has the changed values plus every other updatable field read from
        /// the stored record. Incoming values take precedence, and stored values only fill gaps.
        /// </summary>
        public static Entity CreateCompleteDirtyRecord(this Entity entity, IOrganizationService org, MetadataCache metadataCache)
        {
            var em = metadataCache.GetEntityMetadata(entity.LogicalName);
            var dirtyRecord = new Entity(entity.LogicalName, entity.Id);

            // The new entity shares the same attribute collection object as the input. Fields
            // filled in below therefore also appear on the input entity.
            dirtyRecord.Attributes = entity.Attributes;
            var fullRecord = org.Retrieve(entity.LogicalName, entity.Id, new ColumnSet(em.Attributes.Where(a => a.IsValidForUpdate.HasValue && a.IsValidForUpdate.Value).Select(a => a.LogicalName).ToArray()));
            foreach (var attributeValue in fullRecord.Attributes)
            {
                if (!dirtyRecord.Attributes.ContainsKey(attributeValue.Key))
                {
                    dirtyRecord[attributeValue.Key] = attributeValue.Value;
                }
            }

            return dirtyRecord;
        }

        /// <summary>
        /// Creates the record and returns its new id. If statecode is present and non-zero, state
        /// and status are removed from the entity before Create, and a SetStateRequest applies them
        /// once the record exists. A state of 0 goes through Create unchanged. The input entity is
        /// changed in place: it loses those two fields and gets its new Id.
        /// </summary>
        public static Guid CreateWithStateCode(this IOrganizationService org, Entity entity)
        {
            SetStateRequest req = null;
            if (entity.Contains("statecode") && entity.GetAttributeValue<OptionSetValue>("statecode").Value != 0)
            {
                var state = entity.GetAttributeValue<OptionSetValue>("statecode");
                entity.Attributes.Remove("statecode");
                // If no statuscode was supplied, status is null in the request.
                var status = entity.GetAttributeValue<OptionSetValue>("statuscode");
                entity.Attributes.Remove("statuscode");
                req = new SetStateRequest() { State = state, Status = status };
            }

            entity.Id = org.Create(entity);

            if (req != null)
            {
                // The moniker can only be set after Create, because the new id is not known before
                // then.
                req.EntityMoniker = entity.ToEntityReference();
                org.Execute(req);
            }

            return entity.Id;
        }
    }
}
