/*
 * Keeps a modern master record in step with a legacy record when that record is updated or when
 * the vellavia_TriggerRecalculation action names it. Execute finds the record and its legacy
 * mapping, then stops early if the record is already flagged, has its master link cleared, or
 * comes from Dynamics. Otherwise it takes the mapping lock and checks which real-time dedupe rules
 * the change touches. If none are touched, it recalculates the current master. If some are, it
 * either joins the record to a matching group, keeps its sole-source master or creates a new
 * master, and then reconciles any master the record left.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules;
using Vellavia.DuplicateDetectionPlus.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.WebServiceClient;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Vellavia.DuplicateDetectionPlus.Models;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class UpdateLegacyRecordHandler : BaseLegacyOlmHandler, IPlugin
    {
        /// <summary>
        /// Handles only the Update message and the vellavia_TriggerRecalculation action; any other
        /// message returns before a lock is taken or data is read.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {

            IPluginExecutionContext context = (IPluginExecutionContext)
                serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory =
                (IOrganizationServiceFactory)serviceProvider.GetService(
                    typeof(IOrganizationServiceFactory));
            IOrganizationService service = serviceFactory.CreateOrganizationService(context.UserId);
            // Passing null builds a service that runs as the system user rather than the calling
            // user; it is only passed on to the recalculation and best-guess helpers.
            IOrganizationService adminService = serviceFactory.CreateOrganizationService(null);
            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            MetadataCache metadataCache = new MetadataCache(service);

            Entity target;
            if (context.MessageName == "Update")
            {
                // UpdateRequest.Target reads the "Target" entry of the shared InputParameters
                // collection, so target is the message's own entity object and edits to it change
                // that object in place.
                var request = new UpdateRequest { Parameters = context.InputParameters };
                target = request.Target;
            }
            else if(context.MessageName == "vellavia_TriggerRecalculation")
            {
                // The action needs both inputs as strings: RecordId must parse as a Guid, and
                // LogicalName must name an entity the metadata cache can resolve.
                if (!context.InputParameters.ContainsKey("RecordId") || !context.InputParameters.ContainsKey("LogicalName"))
                {
                    throw new InvalidPluginExecutionException("vellavia_TriggerRecalculation action called with missing details");
                }

                var recordId = (string)context.InputParameters["RecordId"];
                var logicalName = (string)context.InputParameters["LogicalName"];
                var entityMetadata = metadataCache.GetEntityMetadata(logicalName);
                // Every attribute that is valid for update is loaded, so the retrieved record
                // stands in for an Update target that carries all editable fields.
                target = service.Retrieve(
                    logicalName,
                    new Guid(recordId),
                    new ColumnSet(
                        entityMetadata.Attributes.Where(a=> a.IsValidForUpdate.HasValue && a.IsValidForUpdate.Value).Select(a => a.LogicalName).ToArray()
                ));
            }
            else
            {
                return;
            }

            tracingService.Trace(target);

            LegacyMapping legacyMapping = OrganizationServiceHelper.GetLegacyMapping(service, target.LogicalName);

            // A change that carries vellavia_duplicatedetectedid in any form, including null, ends
            // processing.
            if (target.Attributes.ContainsKey("vellavia_duplicatedetectedid"))
            {
                tracingService.TraceWithTimestamp("vellavia_duplicatedetectedid field is set - nothing to do");
                return;
            }
            else if (target.Attributes.ContainsKey(legacyMapping.LookupAttrName) && target.Attributes[legacyMapping.LookupAttrName] == null)
            {
                tracingService.TraceWithTimestamp($"Lookup attribute ({legacyMapping.LookupAttrName}) is set - nothing to do");
                return;
            }
            // A partial Update may not carry the source location, so it is read from the stored
            // record and copied onto target, which lets the Dynamics check below always see a
            // value when one exists.
            if (!target.Contains(legacyMapping.LegacySourceLocationAttrName))
            {
                var preImage = service.Retrieve(target.LogicalName, target.Id, new ColumnSet(legacyMapping.LegacySourceLocationAttrName));
                target[legacyMapping.LegacySourceLocationAttrName] = preImage.GetAttributeValue<OptionSetValue>(legacyMapping.LegacySourceLocationAttrName);
            }
            OptionSetValue source = target.GetAttributeValue<OptionSetValue>(legacyMapping.LegacySourceLocationAttrName);
            // OptionSetValue compares by its integer value, so a record whose source matches the
            // mapping's Dynamics value is never processed; a null source continues.
            if (source != null && source.Equals(new OptionSetValue(legacyMapping.DynamicsSourceAttrValue)))
            {
                tracingService.TraceWithTimestamp("Source is Dynamics - nothing to do");
                return;
            }

            tracingService.TraceWithTimestamp($"Waiting for exclusive lock...");
            // The mapping's Lock is called before any rule evaluation or writes, so all later
            // reads and updates happen after that call returns.
            legacyMapping.Lock(service);
            tracingService.TraceWithTimestamp($"Got exclusive lock");

            List<DeDupePlusRules> impactedDedupeRules = DeDupePlusRulesHelper.GetDeDupePlusRules(service,
                    ruleImplementationBinder: new DedupeRuleBinder()).Where(d => d.RealTimeEnabled).ToList();

            // A rule can land in both lists: the master list holds rules on this entity whose
            // fields this change touches, and the legacy list holds rules on another entity that
            // reach this entity through a related field.
            List<DeDupePlusRules> impactedRulesWithMasterMatch = new List<DeDupePlusRules>();
            List<DeDupePlusRules> impactedRulesWithLegacyMatch = new List<DeDupePlusRules>();
            foreach (var rule in impactedDedupeRules)
            {
                var ruleFields = ((IDeDupeRuleImplementation)rule.RuleSet).GetBaseAttributeNames(service, rule.BaseEntityType);

                // Only the attributes present on target are checked, so for Update this means the
                // fields actually sent. For the action it means every updatable field that was
                // retrieved.
                if (rule.BaseEntityType.Equals(target.LogicalName) && target.Attributes.Any(a => ruleFields.Contains(a.Key)))
                {
                    impactedRulesWithMasterMatch.Add(rule);
                }
                // The substring filter is a cheap prefilter; only fields that parse as a
                // RelatedField whose related type equals this entity count, and break adds each
                // rule at most once.
                foreach (var ruleField in ruleFields.Where(r => r.Contains(target.LogicalName)))
                {
                    RelatedField fieldComponents;
                    if (RelatedField.TryParse(ruleField, out fieldComponents))
                    {
                        if (fieldComponents.RelatedType == target.LogicalName)
                        {
                            impactedRulesWithLegacyMatch.Add(rule);
                            break;
                        }
                    }
                }
            }

            // With no master-matching rule touched, group membership is left as it is and only the
            // merged values of the current master are rebuilt.
            if (!impactedRulesWithMasterMatch.Any())
            {
                tracingService.TraceWithTimestamp("No impacted dedupe rules, recalculating existing master");
                Entity preImage = service.Retrieve(target.LogicalName, target.Id, new ColumnSet(legacyMapping.LookupAttrName));
                if (preImage.GetAttributeValue<EntityReference>(legacyMapping.LookupAttrName) == null)
                {
                    tracingService.TraceWithTimestamp("No existing master - nothing to do");
                    return;
                }
                // The current master is read as an override entity and passed to the recalculation
                // together with the changed target, so the merged result reflects the incoming
                // values.
                Entity existingMaster = GetOverrideEntity(service, metadataCache, target.LogicalName, legacyMapping, preImage.GetAttributeValue<EntityReference>(legacyMapping.LookupAttrName).Id);
                Entity mergedMaster = OrganizationServiceHelper.ConvertToEntityType(OrganizationServiceHelper.RecalculateLegacyGroup(
                    service, context, adminService, metadataCache, legacyMapping, target, preImage.GetAttributeValue<EntityReference>(legacyMapping.LookupAttrName).Id, overrideEntity: existingMaster), service, metadataCache, new Entity(legacyMapping.ModernLogicalName, preImage.GetAttributeValue<EntityReference>(legacyMapping.LookupAttrName).Id));
                // CalculateMasterUpdate yields the attributes to write; an empty result means
                // nothing differs and no Update call is made.
                Entity masterUpdate = CalculateMasterUpdate(service, mergedMaster, metadataCache);
                if (masterUpdate.Attributes.Any())
                {
                    tracingService.TraceWithTimestamp($"Updating master");
                    tracingService.Trace(masterUpdate);
                    service.Update(masterUpdate);
                }
            }
            else
            {
                tracingService.TraceWithTimestamp($"{impactedRulesWithMasterMatch.Count} impacted dedupe rules, re-running duplicate detection");
                // The full record, with pending changes applied, supplies the previous master
                // link, because target alone may not hold the lookup.
                Entity existingRecord = OrganizationServiceHelper.CreateCompleteDirtyRecord(target, service, metadataCache);
                EntityReference existingMasterRef = existingRecord.GetAttributeValue<EntityReference>(legacyMapping.LookupAttrName);
                // Guid.Empty marks "no previous master" and is reused below as the signal that no
                // old master needs recalculating.
                Guid existingMasterId = existingMasterRef == null ? Guid.Empty : existingMasterRef.Id;
                List<Guid> groupMembers;
                // A value here means matching found a single group to join, and groupMembers holds
                // the records used to choose the best-guess master values.
                Guid? winningMaster = FindMatchingMaster(service, target, legacyMapping, metadataCache, out groupMembers);
                if (winningMaster.HasValue)
                {
                    tracingService.TraceWithTimestamp($"Found single group {winningMaster}, recalculating master");
                    Entity preImage = GetOverrideEntity(service, metadataCache, target.LogicalName, legacyMapping, winningMaster.Value);

                    Entity mergedMaster =
                        OrganizationServiceHelper.ConvertToEntityType(
                            OrganizationServiceHelper.CalculateBestGuessMaster(service, context, adminService, metadataCache,
                                legacyMapping, target, groupMembers, overrideEntity: preImage), service, metadataCache, new Entity(legacyMapping.ModernLogicalName, winningMaster.Value));

                    Entity masterUpdate = CalculateMasterUpdate(service, mergedMaster, metadataCache);
                    if (masterUpdate.Attributes.Any())
                    {
                        tracingService.TraceWithTimestamp($"Updating master");
                        tracingService.Trace(masterUpdate);
                        service.Update(masterUpdate);
                    }
                    // Example: previous master A and winning group B gives existingMasterId = B,
                    // so A is recalculated below. If the winner is A itself, existingMasterId
                    // becomes Guid.Empty and that step is skipped.
                    if (existingMasterId != winningMaster)
                    {
                        tracingService.TraceWithTimestamp("Updating legacy record to point to new master");
                        existingMasterId = mergedMaster.Id;
                        target[legacyMapping.LookupAttrName] = mergedMaster.ToEntityReference();
                        // For Update the new lookup is set on the message's own target object;
                        // only the action path writes it with an explicit service.Update.
                        if (context.MessageName == "vellavia_TriggerRecalculation")
                        {
                            service.Update(target);
                        }
                    }
                    else
                    { 
                        existingMasterId = Guid.Empty;
                    }
                }
                else
                {
                    tracingService.TraceWithTimestamp("Didn't find winning group");
                    bool newMasterRecordRequired = true;

                    // Without a previous master link there is nothing to reuse, so a new master is
                    // always created.
                    if (existingRecord.Attributes.ContainsKey(legacyMapping.LookupAttrName))
                    {
                        tracingService.TraceWithTimestamp("Checking how many other source records are linked to the same master");
                        int sourceCount = GetSourceCountFromProperty(service, existingRecord, legacyMapping);
                        tracingService.TraceWithTimestamp($"Found {sourceCount} source record(s)");
                        // When this record is the group's only source, the existing master is kept
                        // and rebuilt from this record. existingMasterId then stays equal to the
                        // old id, so the old-master step below does not run.
                        if (sourceCount == 1)
                        {
                            tracingService.TraceWithTimestamp("This is the only source record in the group, so re-using same master record");
                            newMasterRecordRequired = false;
                            Entity preImage = GetOverrideEntity(service, metadataCache, target.LogicalName, legacyMapping, existingMasterRef.Id);

                            Entity mergedMaster =
                                OrganizationServiceHelper.ConvertToEntityType(
                                    OrganizationServiceHelper.RecalculateLegacyGroup(service, context, adminService, metadataCache, legacyMapping,
                                        null, existingMasterRef.Id, target.Id, overrideEntity: preImage), service, metadataCache, new Entity(legacyMapping.ModernLogicalName, existingMasterRef.Id));

                            Entity masterUpdate = CalculateMasterUpdate(service, mergedMaster, metadataCache);
                            if (masterUpdate.Attributes.Any())
                            {
                                tracingService.TraceWithTimestamp($"Updating master");
                                tracingService.Trace(masterUpdate);
                                service.Update(masterUpdate);
                            }
                        }
                        else
                        {
                            // Removing the lookup keeps the old master link out of the record that
                            // MapEntity copies into the new master.
                            existingRecord.Attributes.Remove(legacyMapping.LookupAttrName);
                        }
                    }
                    if (newMasterRecordRequired)
                    {
                        tracingService.TraceWithTimestamp("Creating new master record");
                        Entity mappedRecord = OrganizationServiceHelper.MapEntity(service, metadataCache, existingRecord, legacyMapping.ModernLogicalName);

                        // The parent link is only filled when the mapping has a parent mapping, a
                        // parent lookup field name, and a parent value on target.
                        if (legacyMapping.ParentLegacyMapping != null && !string.IsNullOrEmpty(legacyMapping.ParentLegacyLookupField) && target.GetAttributeValue<EntityReference>(legacyMapping.ParentLegacyLookupField) != null)
                        {
                            LegacyMapping parentMapping = OrganizationServiceHelper.GetLegacyMapping(service, legacyMapping.ParentLegacyMapping.Id);

                            // We can't use the legacy value for the parent master lookup, as it could be legacy or modern. So instead,
                            // we need to fetch the modern master
                            EntityReference legacyParent = target.GetAttributeValue<EntityReference>(legacyMapping.ParentLegacyLookupField);
                            Entity legacyWithModernLinks = service.Retrieve(parentMapping.LegacyLogicalName, legacyParent.Id,
                                new ColumnSet(parentMapping.LookupAttrName));
                            EntityReference modernParent =
                                legacyWithModernLinks.GetAttributeValue<EntityReference>(parentMapping.LookupAttrName);
                            // The parent legacy record's own master lookup supplies the modern
                            // parent; if that parent has no master, the field is set to null.
                            mappedRecord[legacyMapping.MasterParentLookupField] = modernParent;
                        }
                        // Metadata restrictions are applied to the mapped record just before
                        // create, after the parent link is added.
                        ApplyMetadataRestrictions(mappedRecord, metadataCache);
                        // CreateWithStateCode returns the new id, which the entity reference on
                        // the next line and the old-master check below depend on.
                        mappedRecord.Id = OrganizationServiceHelper.CreateWithStateCode(service, mappedRecord);
                        target[legacyMapping.LookupAttrName] = mappedRecord.ToEntityReference();
                        if (context.MessageName == "vellavia_TriggerRecalculation")
                        {
                            tracingService.TraceWithTimestamp("Updating legacy record to point to new master");
                            service.Update(target);
                        }
                        // A new master always differs from any previous master, so when one
                        // existed it is recalculated below without this record.
                        existingMasterId = mappedRecord.Id;
                    }

                }
                // Runs only when the record had a previous master and now points to a different
                // one, either a joined group or a new master.
                if (existingMasterId != Guid.Empty && existingMasterRef != null && existingMasterId != existingMasterRef.Id)
                {
                    tracingService.TraceWithTimestamp($"Recalculating old master {existingMasterRef.Id}");
                    Entity preImage = GetOverrideEntity(service, metadataCache, target.LogicalName, legacyMapping, existingMasterRef.Id);
                    // With add set to false the old group is rebuilt without this record; a null
                    // result is treated as the old master having no group left.
                    Entity mergedMaster =
                        OrganizationServiceHelper.RecalculateLegacyGroup(service, context, adminService, metadataCache, legacyMapping, null,
                            existingMasterRef.Id, target.Id, add: false, overrideEntity: preImage);
                    if (mergedMaster == null)
                    {
                        tracingService.TraceWithTimestamp($"Merging old master with new master");
                        // With no group left, the old master and the record's current master are
                        // merged through MergeRecords rather than left orphaned.
                        OrganizationServiceHelper.MergeRecords(service, legacyMapping.ModernLogicalName, existingMasterId, existingMasterRef.Id);
                        tracingService.TraceWithTimestamp("Merge complete");
                    }
                    else
                    {
                        Entity mappedMaster =
                            OrganizationServiceHelper.ConvertToEntityType(mergedMaster, service, metadataCache, new Entity(legacyMapping.ModernLogicalName, existingMasterRef.Id));
                        Entity masterUpdate = CalculateMasterUpdate(service, mappedMaster, metadataCache);
                        if (masterUpdate.Attributes.Any())
                        {
                            tracingService.Trace("Updating old master");
                            tracingService.Trace(masterUpdate);
                            service.Update(masterUpdate);
                        }
                    }
                    // Child-record recalculation happens only inside this master-change branch,
                    // for rules that reach this entity through a related field.
                    foreach (DeDupePlusRules impactedRule in impactedRulesWithLegacyMatch)
                    {
                        var ruleFields = ((IDeDupeRuleImplementation)impactedRule.RuleSet).GetBaseAttributeNames(service, impactedRule.BaseEntityType);

                        foreach (string ruleField in ruleFields)
                        {
                            RelatedField fieldComponents;
                            if (RelatedField.TryParse(ruleField, out fieldComponents))
                            {
                                QueryExpression query = new QueryExpression(impactedRule.BaseEntityType);
                                // Each parsed related field's lookup is matched against this
                                // record's id, so all base-entity records pointing at it are
                                // found.
                                query.Criteria.AddCondition(fieldComponents.LookupField, ConditionOperator.Equal, target.Id);
                                foreach (var childEntity in service.RetrieveAll(query).ToList())
                                {
                                    tracingService.TraceWithTimestamp($"Recalculating child entity {childEntity.Id}");
                                    // Each child is sent back through the same custom action this
                                    // handler accepts, passing its id as a string and its logical
                                    // name.
                                    OrganizationRequest recalcExecuteRequest = new OrganizationRequest("vellavia_TriggerRecalculation");
                                    recalcExecuteRequest["RecordId"] = childEntity.Id.ToString();
                                    recalcExecuteRequest["LogicalName"] = childEntity.LogicalName;
                                    service.Execute(recalcExecuteRequest);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
