/*
 * Runs duplicate detection as a plugin, either on Create of a record that carries an import
 * sequence number or on a message that supplies a base entity name, record id and changed fields
 * as JSON. Both paths build an in-memory "master" entity, copy values from its lookup targets into
 * extra keys, then run every real-time rule: build a candidate query, add outer joins for
 * related-record columns, retrieve candidates and keep those the rule's IsMatch accepts. Matches
 * found by one rule are skipped by later rules. Unless the base entity name has the "OLM:" prefix,
 * each match is stamped with one generated GUID shared by the whole run. The result goes back on
 * the Create target or in the output parameters.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using AliasedValue = Microsoft.Xrm.Sdk.AliasedValue;

namespace Vellavia.DuplicateDetectionPlus
{
    // ReSharper disable once UnusedMember.Global
    public sealed class DuplicateDetectionAction : IPlugin
    {
        /// <summary>
        /// The user-context service and the system-context service stay separate throughout, and
        /// each rule's SearchAllEnabled flag decides which one queries and updates its candidates.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext) serviceProvider.GetService(typeof(IPluginExecutionContext));

            var serviceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = serviceFactory.CreateOrganizationService(context.UserId);

            // Passing null as the user id gives a service that runs as the system user; it reads
            // rules, exclusions and configuration regardless of the caller's rights.
            var systemOrg = serviceFactory.CreateOrganizationService(null);

            var metadataCache = new MetadataCache(org);
            // Stays null on Create and for unsaved records, so the exclusion check in the match
            // loop only runs when an existing record id was supplied.
            HashSet<string> existingDupeExclusions = null;

            var total = 0;
            var excludedDuplicatesCount = 0;
            // Only the "OLM:" prefix turns this off; matches are then still counted and reported,
            // but no record is updated.
            var checkDuplicates = true;
            string deDupePlusGuidFieldName = null;
            
            try
            {
                Entity master;
                List<DeDupePlusRules> deDupePlusRules;

                // Any other message name takes the branch that reads BaseEntityName, BaseEntityId
                // and DirtyFields from the input parameters.
                var isCreate = context.MessageName == "Create";

                bool forceRequery;
                if (isCreate)
                {
                    var target = (Entity) context.InputParameters["Target"];

                    if (!target.Contains("importsequencenumber"))
                    {
                        // Duplicate Detection is only applicable during import
                        return;
                    }

                    deDupePlusRules = DeDupePlusRulesHelper.GetDeDupePlusRules(systemOrg, target.LogicalName, new DedupeRuleBinder())
                        .Where(d => d.RealTimeEnabled).ToList();

                    // Starting from a default instance and then copying the target's attributes
                    // over it gives rules a value for fields the import left unset.
                    master = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, target.LogicalName);

                    foreach (var attributeAndValue in target.Attributes)
                    {
                        master[attributeAndValue.Key] = attributeAndValue.Value;
                    }

                    // Create always re-derives the owning business unit when a rule uses it,
                    // because a new record has no stored value.
                    forceRequery = true;
                }
                else
                {
                    var baseEntityName = (string) context.InputParameters["BaseEntityName"];
                    var baseEntityId = (string) context.InputParameters["BaseEntityId"];
                    var dirtyFields = (string) context.InputParameters["DirtyFields"];

                    var globalSearch = false;
                    if (context.InputParameters.ContainsKey("GlobalSearch"))
                    {
                        globalSearch = (bool) context.InputParameters["GlobalSearch"];
                    }

                    // For example "OLM:account:new_masterid" yields the entity name "account" and
                    // the column "new_masterid" that is read from every candidate; a value with
                    // fewer than three parts fails here and is reported through the generic
                    // handler.
                    if (baseEntityName.StartsWith("OLM:"))
                    {
                        var parts = baseEntityName.Split(':');
                        baseEntityName = parts[1];
                        deDupePlusGuidFieldName = parts[2];
                        checkDuplicates = false;
                    }

                    var dirty = ParseDirtyFields(org, metadataCache, baseEntityName, dirtyFields);

                    deDupePlusRules = DeDupePlusRulesHelper.GetDeDupePlusRules(systemOrg, baseEntityName, new DedupeRuleBinder())
                        .Where(d => d.RealTimeEnabled).ToList();

                    if (globalSearch)
                    {
                        deDupePlusRules = deDupePlusRules.Where(d => d.GlobalSearchEnabled).ToList();
                    }

                    // Rule attribute names are reduced to the lookup column on the base record,
                    // e.g. "parentcustomerid:account.name" becomes "parentcustomerid", so the
                    // retrieve loads only columns the rules need.
                    var existingRecordFields = new HashSet<string>();
                    foreach (var deDupePlusRule in deDupePlusRules)
                    {
                        var ruleImplementation = (IDeDupeRuleImplementation) deDupePlusRule.RuleSet;
                        existingRecordFields.UnionWith(ruleImplementation.GetBaseAttributeNames(systemOrg, baseEntityName)
                            .Where(attr => !string.IsNullOrEmpty(attr))
                            .Select(attr => attr.Split('.')[0].Split(':')[0]));
                    }

                    // An empty id means the record is not saved yet, so there is nothing to
                    // retrieve and no exclusions apply.
                    if (string.IsNullOrEmpty(baseEntityId))
                    {
                        master = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, baseEntityName);
                    }
                    else
                    {
                        master = org.Retrieve(baseEntityName, new Guid(baseEntityId), new ColumnSet(existingRecordFields.ToArray()));
                        
                        existingDupeExclusions = DeDupePlusRulesHelper.GetDuplicateExclusions(systemOrg, baseEntityId);
                    }
                    // The form's changed values overwrite the stored ones so matching uses what
                    // the user is editing.
                    foreach (var key in dirty.Keys)
                    {
                        master[key] = dirty[key];
                    }
                    // On an edit the business unit is only recomputed when the owner itself
                    // changed.
                    forceRequery = dirty.ContainsKey("ownerid");
                }

                // This must run after the dirty values are merged, so related values come from the
                // lookups as edited.
                PopulateRelatedFields(systemOrg, org, master, deDupePlusRules);

                // The business unit comes from the owner's user record; with no owner set, the
                // initiating user is assumed to become the owner.
                if (forceRequery && deDupePlusRules.Any(rule => ((IDeDupeRuleImplementation) rule.RuleSet).GetBaseAttributeNames(org, master.LogicalName).Contains("owningbusinessunit")))
                {
                    var owner = master.GetAttributeValue<EntityReference>("ownerid");
                    if (owner == null)
                    {
                        owner = new EntityReference("systemuser", context.InitiatingUserId);
                    }
                    var owningUser = org.Retrieve(owner, new ColumnSet("businessunitid"));
                    master["owningbusinessunit"] = owningUser.GetAttributeValue<EntityReference>("businessunitid");
                }

                // Stays an empty string unless at least one non-excluded match is found.
                var duplicateId = string.Empty;
                // One GUID per run, so every record matched by any rule gets the same marker
                // value.
                var duplicateGuid = Guid.NewGuid();
                var duplicateGroups = new List<DuplicateGroups>();

                // When no OLM column name was given the check always runs; otherwise it runs on
                // about one call in ten.
                if (deDupePlusGuidFieldName == null || new Random().Next(0, 10) == 0)
                {
                    ValidateLicense(context, systemOrg, false);
                }

                // Shared across all rules so a record matched by several rules is counted, stamped
                // and listed once.
                var matchedResults = new HashSet<EntityReference>();

                bool includeDuplicates = false;
                if (context.InputParameters.ContainsKey("IncludeDuplicates"))
                {
                    includeDuplicates = (bool)context.InputParameters["IncludeDuplicates"];
                }

                foreach (var deDupePlusRule in deDupePlusRules)
                {
                    EntityMetadata metadata = null;
                
                    var ruleImplementation = (IDeDupeRuleImplementation)deDupePlusRule.RuleSet;
                    var query = new QueryExpression(deDupePlusRule.MatchingEntityType)
                    {
                        Criteria = ruleImplementation.GetCandidateFilter(master, systemOrg, metadataCache, deDupePlusRule.MatchingEntityType, out var fields)
                    };
                    // GetCandidateFilter returns the criteria and, through its out parameter, the
                    // columns the rule needs on each candidate.
                    query.ColumnSet = new ColumnSet(fields);

                    if (includeDuplicates)
                    {
                        // The primary name column is only added when the caller asked for the
                        // duplicate list, because it is used only for the display name.
                        metadata = metadataCache.GetEntityMetadata(deDupePlusRule.MatchingEntityType);
                        query.ColumnSet = new ColumnSet(fields.Union(new[] { metadata.PrimaryNameAttribute }).ToArray());
                    }

                    if (deDupePlusGuidFieldName != null)
                    {
                        query.ColumnSet.AddColumn(deDupePlusGuidFieldName);
                    }

                    // Known OLM Bug
                    // The ConditionExpression.Values type can be any type
                    // OLM does not handle lookups or options sets and requires the values to be GUID or integer
                    FixCriteriaTypes(query.Criteria);
                    
                    // Dotted related-field columns are swapped for outer joins here; the returned
                    // map turns the joined values back into the original column names after
                    // retrieval.
                    var columnRenames = AddRequiredJoins(metadataCache, query);

                    // Retrieve all the records that match any of the criteria
                    var results = deDupePlusRule.SearchAllEnabled
                        ? systemOrg.RetrieveAll(query)
                        : org.RetrieveAll(query);

                    // Filter any results that fail the DeDupe comparison to catch the OLM bug returning spurious rows for lookup criteria
                    var matchCandidates = results.Where(candidate => candidate.LogicalName != master.LogicalName || candidate.Id != master.Id)
                        .Where(candidate => !matchedResults.Contains(candidate.ToEntityReference()))
                        .Select(candidate => GetAliasedValues(candidate, columnRenames))
                        .Where(candidate => ruleImplementation.IsMatch(master, candidate))
                        .Where(candidate => matchedResults.Add(candidate.ToEntityReference()));

                    // One group per matching entity type, shared by rules that target the same
                    // type; it is added even when no match follows, so empty groups are serialised
                    // too.
                    var group = duplicateGroups.SingleOrDefault(d => d.LogicalName == deDupePlusRule.MatchingEntityType);
                    if (group == null)
                    {
                        group = new DuplicateGroups(deDupePlusRule.MatchingEntityType);
                        duplicateGroups.Add(group);
                    }

                    // matchCandidates is lazy, so the query results are filtered and
                    // matchedResults is updated only as this loop enumerates it; a candidate is
                    // recorded there before the exclusion check, so an excluded record is also
                    // skipped by later rules.
                    foreach (var duplicate in matchCandidates)
                    {
                        // Exclusions are compared as GUID strings; an excluded match is neither
                        // counted in the total nor stamped.
                        if (existingDupeExclusions != null && existingDupeExclusions.Contains(duplicate.Id.ToString()))
                        {
                            excludedDuplicatesCount++;
                            continue;
                        }

                        total++;

                        if (checkDuplicates)
                        {
                            var entityToUpdate = new Entity(deDupePlusRule.MatchingEntityType)
                            {
                                Id = duplicate.Id,
                                ["vellavia_duplicatedetectedid"] = duplicateGuid.ToString()
                            };
                            // The update uses the same service that found the record, so a
                            // system-wide search can also mark records the caller cannot write.
                            if (deDupePlusRule.SearchAllEnabled)
                            {
                                systemOrg.Update(entityToUpdate);
                            }
                            else
                            {
                                org.Update(entityToUpdate);
                            }
                        }

                        duplicateId = duplicateGuid.ToString();

                        if (includeDuplicates)
                        {
                            // metadata is non-null here because it was loaded above whenever
                            // includeDuplicates is true.
                            var duplicateRecord = new DuplicateRecord
                            {
                                RecordId = duplicate.Id,
                                DisplayName = duplicate.GetAttributeValue<string>(metadata.PrimaryNameAttribute),
                            };

                            if (deDupePlusGuidFieldName != null)
                            {
                                // The OLM column is read as a lookup; candidates where it is empty
                                // keep no master id.
                                var olmMasterId = duplicate.GetAttributeValue<EntityReference>(deDupePlusGuidFieldName);
                                if (olmMasterId != null)
                                {
                                    duplicateRecord.OlmMasterId = olmMasterId.Id; 
                                }
                            }

                            group.Duplicates.Add(duplicateRecord);
                        }
                    }
                }

                // Write to Target if plugin is PreOperation
                if (context.MessageName == "Create")
                {
                    var target = (Entity)context.InputParameters["Target"];
                    // Receives an empty string when nothing matched.
                    target["vellavia_duplicatedetectedid"] = duplicateId;
                }
                else
                {
                    // Write to OutputParameters if plugin is PostOperation
                    context.OutputParameters["DuplicateId"] = duplicateId;
                    // Excluded matches are reported separately and are not part of this count.
                    context.OutputParameters["DuplicateCount"] = total;
                    context.OutputParameters["ExcludedDuplicateCount"] = excludedDuplicatesCount;
                    // Serialised even without includeDuplicates; the groups then list entity types
                    // with empty duplicate lists.
                    context.OutputParameters["Duplicates"] = JsonConvert.SerializeObject(duplicateGroups);
                }

            }
            catch (InvalidPluginExecutionException)
            {
                // Plugin exceptions raised on purpose, such as the licence messages, pass through
                // unchanged; anything else is wrapped below with its full text.
                throw;
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException($"DeDupePlusDetectionAction failed - {ex}");
            }
        }

        /// <summary>
        /// Moves each joined value from its alias key to the dotted column name the rule expects,
        /// so IsMatch reads candidates with the same keys PopulateRelatedFields wrote on the
        /// master. The candidate is changed in place and its aliased entries are kept.
        /// </summary>
        private Entity GetAliasedValues(Entity candidate, IDictionary<string, string> columnRenames)
        {
            foreach (var rename in columnRenames)
            {
                var aliasedValue = candidate.GetAttributeValue<AliasedValue>(rename.Key);
                if (aliasedValue != null)
                {
                    candidate[rename.Value] = aliasedValue.Value;
                }
            }
            return candidate;
        }

        /// <summary>
        /// Walks the columns from the end because RemoveAt shifts later items, and going downward
        /// keeps the unvisited indexes valid. Two columns that map to the same alias and attribute
        /// make Dictionary.Add throw.
        /// </summary>
        private IDictionary<string, string> AddRequiredJoins(MetadataCache metadataCache, QueryExpression qry)
        {
            var columnRenames = new Dictionary<string, string>();
            for (var i = qry.ColumnSet.Columns.Count - 1; i >= 0; i--)
            {
                var column = qry.ColumnSet.Columns[i];
                if (!RelatedField.TryParse(column, out var field))
                {
                    continue;
                }

                var linkEntity = AddLinkEntity(metadataCache, qry, field);

                if (!linkEntity.Columns.Columns.Contains(field.RelatedAttribute))
                {
                    linkEntity.Columns.AddColumn(field.RelatedAttribute);
                }
                qry.ColumnSet.Columns.RemoveAt(i);

                columnRenames.Add(linkEntity.EntityAlias + "." + field.RelatedAttribute, column);
            }
            // Criteria are rewritten afterwards so a condition on the same lookup reuses the join
            // already created for a column.
            AddRequiredJoins(metadataCache, qry, qry.Criteria);
            return columnRenames;
        }

        /// <summary>
        /// Reuses a top-level link with the same lookup column and target type, so each lookup is
        /// joined once per query.
        /// </summary>
        private LinkEntity AddLinkEntity(MetadataCache metadataCache, QueryExpression qry, RelatedField field)
        {
            LinkEntity linkEntity = null;
            foreach (var entity in qry.LinkEntities)
            {
                if (entity.LinkFromAttributeName == field.LookupField && entity.LinkToEntityName == field.RelatedType)
                {
                    linkEntity = entity;
                    break;
                }
            }

            if (linkEntity == null)
            {
                linkEntity = qry.AddLink(field.RelatedType, field.LookupField, metadataCache.GetEntityMetadata(field.RelatedType).PrimaryIdAttribute);
                // Left outer so candidates with an empty lookup still come back instead of being
                // dropped by the join.
                linkEntity.JoinOperator = JoinOperator.LeftOuter;
                // E.g. lookup "parentcustomerid" to "account" gives the alias
                // "parentcustomerid_account", which is also the prefix of the rename keys.
                linkEntity.EntityAlias = field.LookupField + "_" + field.RelatedType;
            }

            return linkEntity;
        }

        /// <summary>
        /// Rewrites every condition on a related field to target the joined entity's attribute
        /// through its alias, recursing into nested filters.
        /// </summary>
        private void AddRequiredJoins(MetadataCache metadataCache, QueryExpression qry, FilterExpression criteria)
        {
            foreach (var condition in criteria.Conditions)
            {
                if (!RelatedField.TryParse(condition.AttributeName, out var field))
                {
                    continue;
                }

                var linkEntity = AddLinkEntity(metadataCache, qry, field);

                condition.AttributeName = field.RelatedAttribute;
                condition.EntityName = linkEntity.EntityAlias;
            }
            foreach (var filter in criteria.Filters)
            {
                AddRequiredJoins(metadataCache, qry, filter);
            }
        }

        /// <summary>
        /// Collects every dotted attribute name the rules use and groups them by the part before
        /// the dot; e.g. "parentcustomerid:account.name" and "parentcustomerid:account.telephone1"
        /// become one group "parentcustomerid:account" with "name" and "telephone1", so the related
        /// record is read once.
        /// </summary>
        private static void PopulateRelatedFields(IOrganizationService systemOrg, IOrganizationService org, Entity master,
            List<DeDupePlusRules> deDupePlusRulesList)
        {
            var allFieldNames = new HashSet<string>();
            foreach (var deDupePlusRules in deDupePlusRulesList)
            {
                var ruleImplementation = (IDeDupeRuleImplementation) deDupePlusRules.RuleSet;

                allFieldNames.UnionWith(ruleImplementation.GetBaseAttributeNames(systemOrg, deDupePlusRules.BaseEntityType)
                    .Where(attr => !string.IsNullOrEmpty(attr) && attr.Contains(".")));
            }
            var fieldsByBaseField = allFieldNames.Select(attr => attr.Split('.')).GroupBy(parts => parts[0], parts => parts[1]);
            foreach (var fieldRequestGroup in fieldsByBaseField)
            {
                var fieldRequest = fieldRequestGroup.Key.Split(':');
                var field = fieldRequest[0];
                var relatedType = fieldRequest[1];
                var relatedFields = fieldRequestGroup.ToArray();

                // When the lookup attribute already holds a full Entity its values are copied
                // without a retrieve.
                if (master.Contains(field) && master[field] is Entity)
                {
                    var relatedRecord = master.GetAttributeValue<Entity>(field);
                    CopyFieldsToMaster(master, relatedFields, relatedRecord, fieldRequestGroup);
                }
                else
                {
                    var related = master.GetAttributeValue<EntityReference>(field);
                    // A missing lookup, or one pointing at a different entity type, still gets
                    // null entries so every expected key exists on the master.
                    if (related == null || related.LogicalName != relatedType)
                    {
                        foreach (var fieldName in relatedFields)
                        {
                            master[fieldRequestGroup.Key + "." + fieldName] = null;
                        }
                    }
                    else
                    {
                        // The related record is read with the caller's service and only the
                        // grouped columns.
                        var relatedRecord = org.Retrieve(related, new ColumnSet(relatedFields));
                        CopyFieldsToMaster(master, relatedFields, relatedRecord, fieldRequestGroup);
                    }
                }
            }
        }

        /// <summary>
        /// TryGetValue leaves value null for an attribute the related record lacks, so the master
        /// always receives every requested key.
        /// </summary>
        private static void CopyFieldsToMaster(Entity master, string[] relatedFields, Entity relatedRecord, IGrouping<string,string> lookup)
        {
            foreach (var relatedField in relatedFields)
            {
                relatedRecord.Attributes.TryGetValue(relatedField, out var value);
                master[lookup.Key + "." + relatedField] = value;
            }
        }

        /// <summary>
        /// Checks run in order: missing global configuration, then the publish flag only when
        /// checkPublishAll is set, then the authentication result; a non-minimum AuthorisedUntil
        /// selects the expiry message.
        /// </summary>
        internal static void ValidateLicense(IPluginExecutionContext context, IOrganizationService org, bool checkPublishAll)
        {
            // Check the license
            var globalConfig = OrganizationServiceHelper.GetGlobalConfig(org);
            if (globalConfig == null)
            {
                throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            }
            if (checkPublishAll && globalConfig.GetAttributeValue<bool>("vellavia_publishallrequired"))
            {
                throw new InvalidPluginExecutionException("Duplicate detection will not work correctly until all customizations have been published");
            }

            var authentication = new AuthenticationObject(context, org, globalConfig);

            if (!authentication.Authorised)
            {
                if (authentication.AuthorisedUntil > DateTime.MinValue)
                {
                    throw new InvalidPluginExecutionException($"Your vellavia duplicare™ license expired on {authentication.AuthorisedUntil:s}");
                }

                throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            }
        }

        /// <summary>
        /// The JSON object maps field names to raw form values, which are converted in place to SDK
        /// types for the named entity before being merged into the master.
        /// </summary>
        internal static IDictionary<string, object> ParseDirtyFields(IOrganizationService org, MetadataCache metadataCache, string entityName, string inputDirtyFields)
        {
            var dirty = JsonConvert.DeserializeObject<IDictionary<string, object>>(inputDirtyFields);

            Serialization.FormToSdkTypes(org, metadataCache, entityName, dirty);
            
            return dirty;
        }

        /// <summary>
        /// Replaces in place each EntityReference value with its Id and each OptionSetValue with
        /// its integer, e.g. OptionSetValue(3) becomes 3, then recurses into nested filters; any
        /// other value is written back unchanged.
        /// </summary>
        private void FixCriteriaTypes(FilterExpression criteria)
        {
            foreach (var condition in criteria.Conditions)
            {
                for (var i = 0; i < condition.Values.Count; i++)
                {
                    var value = condition.Values[i];
                    if (value is EntityReference reference)
                    {
                        value = reference.Id;
                    }
                    else if (value is OptionSetValue optionSetValue)
                    {
                        value = optionSetValue.Value;
                    }

                    condition.Values[i] = value;
                }
            }
            foreach (var filter in criteria.Filters)
            {
                FixCriteriaTypes(filter);
            }
        }
    }
}
