/*
 * Keeps the platform customisations behind each duplicate-detection configuration record in step
 * with that record's lifecycle. Execute reads the plugin message and routes creation and
 * activation to AddDedupeFunctionality, and deletion and deactivation to
 * RemoveDedupeFunctionality; a change to the global-search flag updates ribbons table by table.
 * Adding creates a tracking text field on the base and matching tables, a synchronous Create step
 * and a duplicate rule linking the two. Removing undoes each piece only once no other active
 * configuration still needs it, querying the configuration table afresh each time. Any change to
 * ribbons or rules raises the shared publish-all-required flag.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ConfigurationHandler : IPlugin
    {
        /// <summary>
        /// Text field added to each base and matching table; the duplicate rule compares this field
        /// on both sides, so records match only when they hold the same non-blank value.
        /// </summary>
        private const string DuplicateIdAttribute = "vellavia_duplicatedetectedid";

        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Calls run as the user who triggered the message, so that user's privileges govern
            // the metadata, rule and step changes below.
            IOrganizationService org = serviceFactory.CreateOrganizationService(context.UserId);
            // One cache for this execution, passed to every method below that reads table
            // metadata.
            var metadataCache = new MetadataCache(org);

            try
            {
                if (context.MessageName == "Create")
                {
                    // Wrapping InputParameters in a typed request gives typed access to the Target
                    // record being created.
                    CreateRequest request = new CreateRequest { Parameters = context.InputParameters };
                    Entity target = request.Target;

                    AddDedupeFunctionality(org, metadataCache, target);
                }
                else if (context.MessageName == "Delete")
                {
                    // Delete input holds only a reference, so the tables come from the pre-image
                    // registered under the name PreImage; if that image is absent the lookup
                    // throws and the delete fails.
                    RemoveDedupeFunctionality(org, metadataCache, context.PreEntityImages["PreImage"]);
                }
                else if (context.MessageName == "SetStateDynamicEntity")
                {
                    SetStateRequest request = new SetStateRequest { Parameters = context.InputParameters };
                    // SetState input carries only a reference and the new state, so the stored
                    // record is fetched to learn its tables and its real-time and global-search
                    // flags.
                    Entity config = org.Retrieve(request.EntityMoniker.LogicalName, request.EntityMoniker.Id, new ColumnSet("vellavia_baseentitytype", "vellavia_matchingentitytype", "vellavia_realtimeenabled", "vellavia_globalsearchenabled"));

                    // Activation builds the customisations; any other state tears them down.
                    if (request.State.Value == (int)dedupeconfiguration_statecode.Active)
                    {
                        AddDedupeFunctionality(org, metadataCache, config);
                    }
                    else
                    {
                        RemoveDedupeFunctionality(org, metadataCache, config);
                    }
                }
                else if (context.MessageName == "Update")
                {
                    UpdateRequest request = new UpdateRequest { Parameters = context.InputParameters };
                    Entity target = request.Target;
                    // Update is handled only when the global-search flag is among the changed
                    // fields; edits to other fields pass through with no action here.
                    if (target.Contains("vellavia_globalsearchenabled")) {
                        // The update target holds only changed fields, so the table names are read
                        // from the stored record and copied onto the target.
                        var preImage = org.Retrieve("vellavia_dedupeplusconfiguration", target.Id, new ColumnSet("vellavia_baseentitytype", "vellavia_matchingentitytype"));

                        target["vellavia_baseentitytype"] = preImage["vellavia_baseentitytype"];
                        target["vellavia_matchingentitytype"] = preImage["vellavia_matchingentitytype"];

                        // Each table is handled once; a configuration matching a table to itself
                        // yields a single entry.
                        List<string> entitiesToUpdate = new List<string>() { preImage.GetAttributeValue<string>("vellavia_baseentitytype") };
                        if (preImage.GetAttributeValue<string>("vellavia_baseentitytype") != preImage.GetAttributeValue<string>("vellavia_matchingentitytype"))
                        {
                            entitiesToUpdate.Add(preImage.GetAttributeValue<string>("vellavia_matchingentitytype"));
                        }

                        foreach (string entity in entitiesToUpdate)
                        {
                            // Check if there are any other active configurations relying on the existing ribbons
                            QueryExpression qe = new QueryExpression("vellavia_dedupeplusconfiguration") { NoLock = true };
                            qe.Criteria.AddCondition("statecode", ConditionOperator.Equal, (int)dedupeconfiguration_statecode.Active);
                            qe.Criteria.AddCondition("vellavia_dedupeplusconfigurationid", ConditionOperator.NotEqual, target.Id);
                            qe.Criteria.AddCondition("vellavia_globalsearchenabled", ConditionOperator.Equal, true);
                            FilterExpression filterQuery = qe.Criteria.AddFilter(LogicalOperator.Or);
                            filterQuery.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, entity);
                            filterQuery.AddCondition("vellavia_matchingentitytype", ConditionOperator.Equal, entity);

                            // Another active global-search configuration still uses this table's
                            // ribbon, so it is left as it is whether the flag is being turned on
                            // or off.
                            if (org.RetrieveMultiple(qe).Entities.Any())
                            {
                                continue;
                            }

                            bool setPublishAllRequired;
                            // License checks apply only when turning global search on; turning it
                            // off is never blocked by licensing.
                            if (target.GetAttributeValue<bool>("vellavia_globalsearchenabled"))
                            {
                                // Check for new license key settings
                                Entity globalConfig = OrganizationServiceHelper.GetGlobalConfig(org);
                                if (globalConfig == null)
                                {
                                    throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
                                }
                                var _authenticationObject = new AuthenticationObject(context, org, globalConfig);
                                if (!_authenticationObject.GlobalSearchAuthorised)
                                {
                                    throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed for global search.");
                                }
                            }

                            // Adds or removes the global-search ribbon on this table according to
                            // the new flag; a true result means customisations changed and must be
                            // published.
                            setPublishAllRequired = SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.DeduplicationPlus, entity, target.GetAttributeValue<bool>("vellavia_globalsearchenabled"));
                            if (setPublishAllRequired)
                            {
                                AuthenticationObject.SetPublishAllRequired(org, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, the licensing errors included, is rethrown with only its message,
                // so callers see the text but the original exception type and stack are dropped.
                throw new InvalidPluginExecutionException(ex.Message);
            }
        }

        /// <summary>
        /// Tears down one configuration's customisations, excluding that record from every lookup
        /// so only other active configurations count. The Create step goes when no other real-time
        /// configuration shares the base table, the duplicate rule when none shares the exact base
        /// and matching pair, and a table's ribbon and tracking field when no active configuration
        /// names it on either side.
        /// </summary>
        private void RemoveDedupeFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity target)
        {
            string baseEntity = target.GetAttributeValue<string>("vellavia_baseentitytype");
            // Matching defaults to the base table; a retrieved record omits null columns, so a
            // configuration with no matching table set falls back here.
            string matchEntity = baseEntity;

            if (target.Attributes.ContainsKey("vellavia_matchingentitytype"))
            {
                matchEntity = target.GetAttributeValue<string>("vellavia_matchingentitytype");
            }

            // Remove the old plugin (going back to local query not usiung metadata cache to avoid caching issues)
            var qe = new QueryExpression("vellavia_dedupeplusconfiguration");
            qe.NoLock = true;
            qe.ColumnSet = new ColumnSet("vellavia_realtimeenabled");
            qe.Criteria.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, baseEntity);
            qe.Criteria.AddCondition("vellavia_matchingentitytype", ConditionOperator.Equal, matchEntity);
            qe.Criteria.AddCondition("vellavia_dedupeplusconfigurationid", ConditionOperator.NotEqual, target.Id);
            qe.Criteria.AddCondition("statecode", ConditionOperator.Equal, (int)dedupeconfiguration_statecode.Active);
            qe.Criteria.AddCondition("vellavia_realtimeenabled", ConditionOperator.Equal, true);
            // Other active real-time configurations for this exact pair; an empty result means the
            // duplicate rule is no longer needed.
            var entities = org.RetrieveMultiple(qe).Entities;

            // Checked on the base table alone, because one Create step serves every matching table
            // of that base.
            var stepQe = new QueryExpression("vellavia_dedupeplusconfiguration");
            stepQe.NoLock = true;
            stepQe.Criteria.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, baseEntity);
            stepQe.Criteria.AddCondition("vellavia_dedupeplusconfigurationid", ConditionOperator.NotEqual, target.Id);
            stepQe.Criteria.AddCondition("statecode", ConditionOperator.Equal, (int)dedupeconfiguration_statecode.Active);
            stepQe.Criteria.AddCondition("vellavia_realtimeenabled", ConditionOperator.Equal, true);
            if (!org.RetrieveMultiple(stepQe).Entities.Any())
            {
                DeletePluginStep(org, baseEntity);
            }

            // Check if there are any other active configurations relying on the existing ribbons
            if (entities.Count == 0)
            {
                // Remove duplicate rules
                var qe2 = new QueryExpression("duplicaterule");
                qe2.NoLock = true;
                // The rule is found only by name, so this must be built exactly as in
                // AddDedupeFunctionality; base account and matching contact give "Vellavia
                // DuplicateDetectionPlus account to contact DeDupe rule".
                qe2.Criteria.AddCondition("name", ConditionOperator.Equal, "Vellavia DuplicateDetectionPlus " + baseEntity + " to " + matchEntity + " DeDupe rule");
                var dr = org.RetrieveMultiple(qe2);
                // Acts only on exactly one match; zero or several rules with the name are left
                // alone.
                if (dr.Entities.Count == 1)
                {
                    org.Execute(new UnpublishDuplicateRuleRequest()
                    {
                        DuplicateRuleId = dr.Entities[0].Id
                    });

                    org.Delete(dr.EntityName, dr.Entities[0].Id);
                }
            }

            var changesMade = false;

            List<string> updatedEntities = new List<string>();
            // Distinct keeps a self-matching table from being handled twice.
            foreach (var entity in new string[] { baseEntity, matchEntity }.Distinct())
            {
                var qe3 = new QueryExpression("vellavia_dedupeplusconfiguration");
                qe3.NoLock = true;
                qe3.Criteria.AddCondition("vellavia_dedupeplusconfigurationid", ConditionOperator.NotEqual, target.Id);
                qe3.Criteria.AddCondition("statecode", ConditionOperator.Equal, (int)dedupeconfiguration_statecode.Active);
                FilterExpression filterQuery = qe3.Criteria.AddFilter(LogicalOperator.Or);
                filterQuery.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, entity);
                filterQuery.AddCondition("vellavia_matchingentitytype", ConditionOperator.Equal, entity);

                // Any other active configuration naming this table, real-time or not, still needs
                // its ribbon and field, so the table is skipped.
                if (org.RetrieveMultiple(qe3).Entities.Any())
                {
                    continue;
                }

                updatedEntities.Add(entity);
                // The helper call sits before the || so it runs on every pass; with changesMade
                // first, short-circuiting would skip it once a change was recorded.
                changesMade = SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.DeduplicationPlus, entity, false) || changesMade;
            }

            // Publishing and syncing run on every removal, even when no rule or ribbon was touched
            // above.
            SolutionHelper.PublishDedupeRules(org);

            SolutionHelper.SyncDedupeRulesAndConfigs(org);

            foreach (var entity in updatedEntities)
            {
                // Do this last so the fields arent locked for change by the duplicate rule and ribbons
                if (DoesFieldExist(metadataCache, entity, DuplicateIdAttribute))
                {
                    DeleteField(org, entity);
                }
            }

            if (changesMade)
            {
                AuthenticationObject.SetPublishAllRequired(org, true);
            }

        }

        /// <summary>
        /// Builds the customisations a configuration needs, validating both tables first. The
        /// tracking field is created on each table lacking it; real-time configurations also get a
        /// Create step on the base table and a duplicate rule for the pair, and global-search
        /// configurations get ribbons on both tables. Existing fields, steps and rules are checked
        /// for first and left in place.
        /// </summary>
        private void AddDedupeFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity target)
        {
            DateTime start = DateTime.Now;

            // Without a base table there is nothing to configure, so the call does nothing; under
            // SetState this happens when the stored base table is empty.
            if (!target.Attributes.ContainsKey("vellavia_baseentitytype"))
                return;

            var baseEntity = target.GetAttributeValue<string>("vellavia_baseentitytype");
            var matchEntity = baseEntity;
            if (target.Attributes.ContainsKey("vellavia_matchingentitytype"))
            {
                matchEntity = target.GetAttributeValue<string>("vellavia_matchingentitytype");
            }
            // A missing or null real-time flag counts as enabled.
            var realtimeEnabled = target.GetAttributeValue<bool?>("vellavia_realtimeenabled") ?? true;

            // Both tables are validated before anything is created, so an unknown name fails
            // before any field, step or rule exists.
            if (metadataCache.GetEntityMetadata(baseEntity) == null)
                throw new InvalidPluginExecutionException("Unknown base entity type " + baseEntity);
            if (metadataCache.GetEntityMetadata(matchEntity) == null)
                throw new InvalidPluginExecutionException("Unknown matching entity type " + matchEntity);

            //Check if create field already exists
            if (!DoesFieldExist(metadataCache, baseEntity, DuplicateIdAttribute))
            {
                CreateField(org, baseEntity);
            }

            if (!baseEntity.Equals(matchEntity) && DoesFieldExist(metadataCache, matchEntity, DuplicateIdAttribute) == false)
            {
                CreateField(org, matchEntity);
            }

            // One step per base table serves all its matching tables, matching the base-only check
            // in RemoveDedupeFunctionality.
            if (realtimeEnabled && DoesCreatePluginStepExist(org, baseEntity) == false)
            {
                CreatePluginStep(org, baseEntity);
                // Do NOT CreatePluginStepCreateForMatchEntity
            }

            var changesMade = false;
            // Create Duplicate Rule
            if (realtimeEnabled)
            {
                // Its easier to leave the unmanaged solution or clear down just ignore existing duplicate rules
                var ruleName = "Vellavia DuplicateDetectionPlus " + baseEntity + " to " + matchEntity + " DeDupe rule";

                var qe = new QueryExpression("duplicaterule");
                qe.NoLock = true;
                qe.Criteria.AddCondition("name", ConditionOperator.Equal, ruleName);
                var dr = org.RetrieveMultiple(qe);
                // An existing rule with this name is kept as it is, whatever its state.
                if (!dr.Entities.Any())
                {
                    // Restriction on no more than 5 published duplicate rules per base entity
                    if (ExistingRuleCount(baseEntity, org) >= 5)
                    {
                        throw new InvalidPluginExecutionException("Max limit on duplicate rules for " + baseEntity + ". Please unpublish one and try again.");
                    }

                    var rule = new Entity("duplicaterule");
                    rule["name"] = ruleName;
                    rule["baseentityname"] = baseEntity.ToLower();
                    rule["matchingentityname"] = matchEntity.ToLower();
                    rule["excludeinactiverecords"] = false;
                    // The rule is created first so its id can link the condition record.
                    rule.Id = org.Create(rule);

                    var cond = new Entity("duplicaterulecondition");
                    cond["baseattributename"] = DuplicateIdAttribute;
                    cond["matchingattributename"] = DuplicateIdAttribute;
                    cond["operatorcode"] = new OptionSetValue(0); // Equals
                    cond["regardingobjectid"] = new EntityReference("duplicaterule", rule.Id);
                    cond["ignoreblankvalues"] = true; // We dont want every null value to be a duplicate

                    org.Create(cond);
                    // Only a newly created rule marks a change here.
                    changesMade = true;
                }
            }

            // Ribbons are added to the base table and, when different, to the matching table; each
            // call sits before the || so it always runs.
            if (target.Attributes.ContainsKey("vellavia_globalsearchenabled") && target.GetAttributeValue<bool>("vellavia_globalsearchenabled"))
            {
                changesMade = SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.DeduplicationPlus, baseEntity, true) || changesMade;
                if (baseEntity != matchEntity)
                {
                    changesMade = SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.DeduplicationPlus, matchEntity, true) || changesMade;
                }
            }

            if (changesMade)
            {
                AuthenticationObject.SetPublishAllRequired(org, true);
            }
        }


        /// <summary>
        /// Looks for a DuplicateDetectionAction step on this table's Create message filter,
        /// matching on those two ids only, so a step in any stage or mode counts.
        /// </summary>
        private bool DoesCreatePluginStepExist(IOrganizationService org, string logicalName)
        {
            var qe = new QueryByAttribute("sdkmessageprocessingstep");

            qe.AddAttributeValue("plugintypeid", PluginRegistration.GetPluginType<DuplicateDetectionAction>(org).Id);
            qe.AddAttributeValue("sdkmessagefilterid", PluginRegistration.GetMessageFilter(org, "Create", logicalName).Id);

            EntityCollection ec = org.RetrieveMultiple(qe);
            return ec.Entities.Count > 0;
        }

        /// <summary>
        /// Registers DuplicateDetectionAction on Create for this table: mode 0 is synchronous, the
        /// stage is pre-operation, rank 1, supported deployment 0 is server only.
        /// </summary>
        private void CreatePluginStep(IOrganizationService org, string logicalName)
        {
            var step = new Entity("sdkmessageprocessingstep");

            step["asyncautodelete"] = false;
            step["invocationsource"] = new OptionSetValue(0);
            step["mode"] = new OptionSetValue(0);
            step["name"] = "Prevent importing duplicate " + logicalName;
            step["plugintypeid"] = PluginRegistration.GetPluginType<DuplicateDetectionAction>(org).ToEntityReference();
            step["rank"] = 1;
            step["sdkmessageid"] = PluginRegistration.GetMessage(org, "Create").ToEntityReference();
            step["sdkmessagefilterid"] = PluginRegistration.GetMessageFilter(org, "Create", logicalName).ToEntityReference();
            step["stage"] = new OptionSetValue(PluginRegistration.PreOperationStage);
            step["supporteddeployment"] = new OptionSetValue(0);

            step.Id = org.Create(step);

            // This will only do something for unmanaged solutions - customization layer isnt adjusted
            SolutionHelper.AddUnmanagedSolutionComponent(org, step);
        }

        private void DeletePluginStep(IOrganizationService org, string logicalName)
        {
            // Deletes every Create step of DuplicateDetectionAction found for this table, so if
            // several exist they all go.
            EntityCollection ec = PluginRegistration.GetPluginSteps<DuplicateDetectionAction>(org, logicalName, "Create");

            foreach (Entity enty in ec.Entities)
            {
                org.Delete(enty.LogicalName, enty.Id);
            }
        }

        /// <summary>
        /// Counts rules on the base table with statecode 1, with no name filter, so rules from any
        /// source count toward the limit of five.
        /// </summary>
        private int ExistingRuleCount(string baseEntity, IOrganizationService org)
        {
            var qe = new QueryExpression("duplicaterule");
            qe.NoLock = true;
            qe.Criteria.AddCondition("baseentityname", ConditionOperator.Equal, baseEntity);
            qe.Criteria.AddCondition("statecode", ConditionOperator.Equal, 1); // Published
            var list = org.RetrieveMultiple(qe);
            return list.Entities.Count;
        }

        private void CreateField(IOrganizationService org, string entityName)
        {
            // Adds an optional single-line text field of up to 100 characters, labelled in
            // language 1033; the schema name is the constant, so the field is found later by that
            // same name.
            CreateAttributeRequest req = new CreateAttributeRequest
            {
                EntityName = entityName.ToLower(),
                Attribute = new StringAttributeMetadata()
                {
                    SchemaName = DuplicateIdAttribute,
                    RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                    MaxLength = 100,
                    FormatName = StringFormatName.Text,
                    DisplayName = new Label("Duplicate Detected ID", 1033),
                    Description = new Label("ID used to detect duplicates using the Duplicate Detection plus supplied by Vellavia.", 1033),
                },
            };
            org.Execute(req);
        }

        private void DeleteField(IOrganizationService org, string entityName)
        {
            // Removes the field and its data from the table; callers reach this only after its
            // rules and ribbons are gone.
            DeleteAttributeRequest req = new DeleteAttributeRequest()
            {
                EntityLogicalName = entityName,
                LogicalName = DuplicateIdAttribute
            };
            org.Execute(req);
        }

        /// <summary>
        /// An unknown table gives null metadata, so the result is false rather than an exception.
        /// </summary>
        private bool DoesFieldExist(MetadataCache metadataCache, string entityName, string fieldName)
        {
            var metadata = metadataCache.GetEntityMetadata(entityName);
            var attr = metadata?.GetAttribute(fieldName);
            return attr != null;
        }

    }
}
