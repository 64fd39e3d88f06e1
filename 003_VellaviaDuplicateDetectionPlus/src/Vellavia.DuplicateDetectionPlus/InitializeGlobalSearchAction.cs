/*
 * Builds the JSON answer for global search in one of two modes, chosen by the optional ConfigForm
 * input. For the configuration form it returns the stored mappings plus, per entity, each
 * attribute used by a global-search-enabled rule that no mapping covers yet. Otherwise it returns
 * the stored mappings extended so that base entities whose rules reference a related record's
 * attribute are mapped alongside that attribute. That mode also returns the entity types the
 * mappings touch. Both modes read rules and the global configuration through the system-context
 * service.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class InitializeGlobalSearchAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var service = factory.CreateOrganizationService(context.UserId);
            var asAdmin = factory.CreateOrganizationService(null);

            var isConfigForm = false;

            // ConfigForm is optional; when it is absent the search branch runs.
            if (context.InputParameters.ContainsKey("ConfigForm"))
            {
                isConfigForm = (bool)context.InputParameters["ConfigForm"];
            }

            if (isConfigForm)
            {
                Guid? globalConfigId;
                var globalSearchConfig = new GlobalSearchConfig
                {
                    GlobalSearchMappings = LoadGlobalSearchMappings(asAdmin, out globalConfigId),
                    GlobalId = globalConfigId
                };

                var rules = Helpers.DeDupePlusRulesHelper.GetDeDupePlusRules(asAdmin, new DedupeRuleBinder()).Where(r => r.GlobalSearchEnabled);

                globalSearchConfig.UnmappedFields = new List<FieldMapping>();

                foreach (var rule in rules)
                {
                    // A rule without a matching entity type is described by its base type. When
                    // the chosen name equals the base type, base attribute names are read;
                    // otherwise matching attribute names are read.
                    var ruleEntityName = rule.MatchingEntityType ?? rule.BaseEntityType;
                    var isCurrentRuleBase = ruleEntityName == rule.BaseEntityType;
                    var currentRuleFields = isCurrentRuleBase ? ((IDeDupeRuleImplementation)rule.RuleSet).GetBaseAttributeNames(asAdmin, ruleEntityName) :
                                                ((IDeDupeRuleImplementation)rule.RuleSet).GetMatchingAttributeNames(asAdmin, ruleEntityName);

                    foreach (var field in currentRuleFields)
                    {
                        var attribute = field;
                        var currentEntityName = ruleEntityName;

                        RelatedField related;
                        // An attribute that refers to a related record is recorded under the
                        // related entity and attribute, so it is checked against the mappings for
                        // that entity.
                        if (RelatedField.TryParse(field, out related))
                        {
                            currentEntityName = related.RelatedType;
                            attribute = related.RelatedAttribute;
                        }

                        var mappedFields = new List<string>();
                        if (globalSearchConfig.GlobalSearchMappings != null)
                        {
                            // Collects each attribute any mapping lists for this entity; with no
                            // stored mappings the list stays empty and every field counts as
                            // unmapped.
                            mappedFields = globalSearchConfig.GlobalSearchMappings.SelectMany(m => m.MapsTo).Where(g => g.Key == currentEntityName).SelectMany(g => g.Value).ToList();
                        }

                        if (mappedFields.Contains(attribute)) continue;

                        // One FieldMapping per entity is kept, so SingleOrDefault finds at most
                        // one. Example: a rule on account using name and telephone1, with a
                        // mapping listing account name, yields account with telephone1 only.
                        var unmappedFieldCollection = globalSearchConfig.UnmappedFields.SingleOrDefault(m => m.EntityName == currentEntityName);

                        if (unmappedFieldCollection == null)
                        {
                            unmappedFieldCollection = new FieldMapping(currentEntityName);
                            globalSearchConfig.UnmappedFields.Add(unmappedFieldCollection);
                        }

                        if (!unmappedFieldCollection.AttributeNames.Contains(attribute))
                            unmappedFieldCollection.AttributeNames.Add(attribute);
                    }
                }
                context.OutputParameters["JsonResponse"] = JsonConvert.SerializeObject(globalSearchConfig);
            }
            else
            {
                var rules = Helpers.DeDupePlusRulesHelper.GetDeDupePlusRules(asAdmin, new DedupeRuleBinder()).Where(d => d.GlobalSearchEnabled).ToList();
                Guid? globalConfigId;
                var searchConfig = new GlobalSearchMetadata { FieldMapping = LoadGlobalSearchMappings(asAdmin, out globalConfigId) };

                foreach (var rule in rules)
                {
                    var ruleProvider = (IDeDupeRuleImplementation)rule.RuleSet;

                    // Only base attribute names are used here, and empty names are skipped.
                    var fieldsToSearch = ruleProvider.GetBaseAttributeNames(asAdmin, rule.BaseEntityType).Where(a => !string.IsNullOrEmpty(a));
                    foreach (var field in fieldsToSearch)
                    {
                        RelatedField relatedField;
                        // The return value is not checked; the branch below runs only when a
                        // related field was produced.
                        RelatedField.TryParse(field, out relatedField);

                        if (relatedField != null)
                        {
                            foreach (var mapping in searchConfig.FieldMapping ?? Enumerable.Empty<GlobalSearchMapping>())
                            {
                                // When a mapping lists the related attribute under its entity, the
                                // raw related-field string is added under the rule's base type.
                                // Example: a mapping of contact to emailaddress1, plus a lead rule
                                // using contact's emailaddress1 through a related field, gains a
                                // lead entry holding that field string.
                                if (mapping.MapsTo.ContainsKey(relatedField.RelatedType) && mapping.MapsTo[relatedField.RelatedType].Contains(relatedField.RelatedAttribute))
                                {
                                    if (mapping.MapsTo.ContainsKey(rule.BaseEntityType))
                                    {
                                        if (!mapping.MapsTo[rule.BaseEntityType].Contains(field))
                                        {
                                            // Union keeps the array free of duplicates. The change
                                            // lives only in the object serialized below, as
                                            // nothing here stores it back.
                                            mapping.MapsTo[rule.BaseEntityType] = mapping.MapsTo[rule.BaseEntityType].Union(new[] { field }).ToArray();
                                        }
                                    }
                                    else
                                    {
                                        mapping.MapsTo.Add(rule.BaseEntityType, new[] { field });
                                    }
                                }
                            }

                        }
                    }
                }

                // EntityTypes lists each entity key across all mappings once, including base types
                // added above; with no mappings it is empty.
                searchConfig.EntityTypes = (searchConfig.FieldMapping ?? Enumerable.Empty<GlobalSearchMapping>()).SelectMany(f => f.MapsTo.Keys).Distinct().ToArray();

                context.OutputParameters["JsonResponse"] = JsonConvert.SerializeObject(searchConfig);
            }
        }


        /// <summary>
        /// Returns the mappings stored as JSON on the global configuration record and sets id to
        /// that record's id. It returns null when no global configuration exists or its format
        /// field is empty, which is why callers test for null. The id is null only when no record
        /// exists.
        /// </summary>
        public List<GlobalSearchMapping> LoadGlobalSearchMappings(IOrganizationService org, out Guid? id)
        {
            List<GlobalSearchMapping> globalSearchMappings = null;
            var globalConfig = OrganizationServiceHelper.GetGlobalConfig(org);
            if (globalConfig != null)
            {
                id = globalConfig.Id;
                var globalSearchString = globalConfig.GetAttributeValue<string>("vellavia_globalsearchformat");

                if (!string.IsNullOrEmpty(globalSearchString))
                {
                    globalSearchMappings = JsonConvert.DeserializeObject<List<GlobalSearchMapping>>(globalSearchString);
                }
            }
            else
            {
                id = null;
            }

            return globalSearchMappings;
        }
    }
}
