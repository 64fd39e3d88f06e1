/*
 * Handles Create, Delete and SetStateDynamicEntity messages for merge configuration records, each
 * of which names a target entity's logical name in vellavia_name. Create and activation check the
 * licence (Create also rejects a second configuration for the same entity) and then enable
 * merging. Delete and deactivation remove it. Enabling merging for an entity outside the four
 * standard ones adds a self-referencing "Merged Into" lookup and, when the entity has statecode, a
 * synchronous Update step for UnmergePlugin. Ribbon XML is updated for every entity. Removal
 * undoes these steps and refuses while the lookup still has dependencies.
 */
using System;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus
{
    public class EntityMergeConfigHandler : IPlugin
    {
        /// <summary>
        /// Entities listed here get only the ribbon change: no lookup or unmerge step is created
        /// for them, and merging them needs just the basic merge licence.
        /// </summary>
        private readonly string[] _baseMergeLogicalNames = { "account", "contact", "lead", "incident" };
        /// <summary>
        /// Schema name of the lookup added to custom entities, and the prefix of its relationship
        /// name: for "new_widget" the relationship is "vellavia_masterid_new_widget".
        /// </summary>
        private const string MasterIdAttribute = "vellavia_masterid";
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Runs as the calling user, so creating metadata, steps and solution components needs
            // that user's privileges.
            var org = serviceFactory.CreateOrganizationService(context.UserId);
            // One cache is shared by all helper calls within this execution.
            var metadataCache = new MetadataCache(org);

            switch (context.MessageName)
            {
                case "Create":
                {
                    // Wrapping InputParameters in a CreateRequest reads the "Target" parameter as
                    // an Entity.
                    var entity = new CreateRequest { Parameters = context.InputParameters }.Target;

                    // The licence is checked before the duplicate check and any metadata change,
                    // so an unlicensed create fails without side effects.
                    CheckAuthorisation(context, org, entity.GetAttributeValue<string>("vellavia_name"));
                    CheckForDuplicates(org, entity);
                    AddMergeFunctionality(org, metadataCache, entity);
                    break;
                }
                case "Delete":
                {
                    // The Delete step must be registered with a pre-image named "PreImage" that
                    // includes vellavia_name, because the record is gone by the time the metadata
                    // is cleaned up.
                    RemoveMergeFunctionality(org, metadataCache, context.PreEntityImages["PreImage"]);
                    break;
                }
                case "SetStateDynamicEntity":
                {
                    var request = new SetStateRequest { Parameters = context.InputParameters };
                    // Only vellavia_name is read, since the add and remove paths use nothing else
                    // from the record.
                    var entity = org.Retrieve(request.EntityMoniker, new ColumnSet("vellavia_name"));
                    // State 0 re-enables merging and is licence-checked. Any other state is
                    // treated as deactivation and removes merge support without a licence check.
                    if (request.State.Value == 0)
                    {
                        CheckAuthorisation(context, org, entity.GetAttributeValue<string>("vellavia_name"));
                        AddMergeFunctionality(org, metadataCache, entity);
                    }
                    else
                    {
                        RemoveMergeFunctionality(org, metadataCache, entity);
                    }
                    break;
                }
            }
        }

        private void CheckAuthorisation(IPluginExecutionContext context, IOrganizationService org, string logicalName)
        {
            // A missing global configuration record is treated as an unlicensed installation.
            var config = org.GetGlobalConfig() ?? throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            var authObject = new AuthenticationObject(context, org, config);
            if (!authObject.MergeAuthorised)
            {
                throw new InvalidPluginExecutionException("Your vellavia duplicare™ license doesnt include the ability to merge");
            }

            // Standard entities pass with MergeAuthorised alone, while any other entity also needs
            // MergeCustomAuthorised.
            if (!_baseMergeLogicalNames.Contains(logicalName) && !authObject.MergeCustomAuthorised)
            {
                throw new InvalidPluginExecutionException("Your vellavia duplicare™ license doesn't include the ability to merge non-standard entities");
            }
        }

        private void CheckForDuplicates(IOrganizationService org, Entity target)
        {
            var query = new QueryExpression("vellavia_entitymergeconfiguration");
            query.Criteria.AddCondition("vellavia_name", ConditionOperator.Equal, target["vellavia_name"]);
            // Excluding the record's own Id means only other configurations with the same entity
            // name count as duplicates.
            query.Criteria.AddCondition("vellavia_entitymergeconfigurationid", ConditionOperator.NotEqual, target.Id);
            var existing = org.RetrieveMultiple(query).Entities;
            if (existing.Any())
            {
                throw new InvalidPluginExecutionException("A Merge+ Rule is already defined for this entity");
            }
        }

        private void AddMergeFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity config)
        {
            var entityName = config.GetAttributeValue<string>("vellavia_name");
            // A null result means no entity has this logical name, so the rule is rejected before
            // anything is changed.
            var entityMetadata = metadataCache.GetEntityMetadata(entityName);
            if (entityMetadata == null)
            {
                throw new InvalidPluginExecutionException($"Invalid entity name {entityName}");
            }
            if (entityName.NotIn(_baseMergeLogicalNames))
            {
                AddRelationship(org, entityName, entityMetadata);
                // The unmerge step filters on statecode, so it is only registered for entities
                // that have that attribute.
                if (entityMetadata.GetAttribute("statecode") != null)
                {
                    ConfigPluginStep(org, entityName, true);
                }
            }
            // Runs for standard and custom entities alike, adding the Merge+ ribbon customisation.
            SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.MergePlus, entityName, true);
        }

        /// <summary>
        /// Finds steps named "Unmerge &lt;logicalName&gt;" for the UnmergePlugin type. Adding
        /// creates a step only when none exists, so re-activating a rule does not duplicate it.
        /// Removing deletes every match.
        /// </summary>
        private void ConfigPluginStep(IOrganizationService org, string logicalName, bool add)
        {
            var query = new QueryByAttribute("sdkmessageprocessingstep");
            query.AddAttributeValue("name", "Unmerge " + logicalName);
            query.AddAttributeValue("plugintypeid", PluginRegistration.GetPluginType<UnmergePlugin>(org).Id);
            // An empty column set is enough because only the Ids of the matching steps are used.
            query.ColumnSet = new ColumnSet();
            var step = org.RetrieveMultiple(query);

            if (add && step.Entities.Count == 0)
            {
                var stepConfig = new Entity("sdkmessageprocessingstep")
                {
                    ["asyncautodelete"] = false,
                    ["invocationsource"] = new OptionSetValue(0),
                    ["mode"] = new OptionSetValue(0), //sync
                    ["name"] = "Unmerge " + logicalName,
                    ["plugintypeid"] = PluginRegistration.GetPluginType<UnmergePlugin>(org).ToEntityReference(),
                    ["rank"] = 1,
                    ["sdkmessageid"] = PluginRegistration.GetMessage(org, "Update").ToEntityReference(),
                    ["sdkmessagefilterid"] = PluginRegistration.GetMessageFilter(org, "Update", logicalName).ToEntityReference(),
                    ["filteringattributes"] = "statecode",
                    ["stage"] = new OptionSetValue(PluginRegistration.PreOperationStage), //pre op
                    ["supporteddeployment"] = new OptionSetValue(0) //server only
                };
                // The new Id is stored on stepConfig so the solution component and the image below
                // can reference the step.
                stepConfig.Id = org.Create(stepConfig);
                // Only the step is added to the unmanaged solution; the image below is created
                // without a separate solution call.
                SolutionHelper.AddUnmanagedSolutionComponent(org, stepConfig);
                var stepImage = new Entity("sdkmessageprocessingstepimage")
                {
                    ["sdkmessageprocessingstepid"] = stepConfig.ToEntityReference(),
                    ["entityalias"] = "PreImage",
                    ["customizationlevel"] = new OptionSetValue(1),
                    ["imagetype"] = new OptionSetValue(0), //pre image
                    ["messagepropertyname"] = "Target",
                    ["attributes"] = MasterIdAttribute,
                    ["name"] = "PreImage"
                };
                // The image exposes the pre-update value of the Merged Into lookup under the alias
                // "PreImage" on the Update Target.
                org.Create(stepImage);
            }
            else if (!add)
            {
                foreach (var entity in step.Entities)
                {
                    org.Delete("sdkmessageprocessingstep", entity.Id);
                }
            }
        }

        /// <summary>
        /// Creates a one-to-many relationship from the entity to itself with the vellavia_masterid
        /// lookup. If the entity already has a many-to-one relationship with that schema name, it
        /// does nothing, so repeated activation is harmless.
        /// </summary>
        private static void AddRelationship(IOrganizationService org, string entityName, EntityMetadata metadata)
        {
            var relationshipSchemaName = $"{MasterIdAttribute}_{entityName}";
            if (metadata.ManyToOneRelationships.Any(r => r.SchemaName == relationshipSchemaName))
            {
                return;
            }
            // RemoveLink on Delete clears the lookup on records that pointed to a deleted master.
            // The other actions do not cascade, and the relationship is hidden from the associated
            // menu.
            var createRequest = new CreateOneToManyRequest
            {
                OneToManyRelationship = new OneToManyRelationshipMetadata
                {
                    ReferencedEntity = entityName,
                    ReferencingEntity = entityName,
                    SchemaName = relationshipSchemaName,
                    AssociatedMenuConfiguration = new AssociatedMenuConfiguration { Behavior = AssociatedMenuBehavior.DoNotDisplay },
                    CascadeConfiguration = new CascadeConfiguration
                    {
                        Assign = CascadeType.NoCascade,
                        Delete = CascadeType.RemoveLink,
                        Merge = CascadeType.NoCascade,
                        Reparent = CascadeType.NoCascade,
                        Share = CascadeType.NoCascade,
                        Unshare = CascadeType.NoCascade
                    }
                },
                Lookup = new LookupAttributeMetadata
                {
                    SchemaName = MasterIdAttribute,
                    DisplayName = new Label("Merged Into", 1033),
                    RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                    Description = new Label("Merged Into", 1033)
                },
                SolutionUniqueName = SolutionHelper.GetUnmanagedSolution(org).Name
            };
            // The relationship and lookup are created in the unmanaged solution named by
            // SolutionHelper.
            org.Execute(createRequest);
        }

        private void RemoveMergeFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity config)
        {
            var entityName = config.GetAttributeValue<string>("vellavia_name");
            // Same test as in AddMergeFunctionality, so only custom entities lose the step and
            // lookup; the ribbon change is reverted for all entities.
            if (!entityName.In(_baseMergeLogicalNames))
            {
                // The step is deleted before the relationship, and a dependency failure below
                // still stops the operation with an exception.
                ConfigPluginStep(org, entityName, false);
                RemoveRelationship(org, metadataCache.GetEntityMetadata(entityName));
            }
            SolutionHelper.ConfigRibbonDiffXml(org, metadataCache, RibbonDiffSource.MergePlus, entityName, false);
        }

        /// <summary>
        /// Looks up the relationship by the same computed schema name used when it was created, and
        /// does nothing if it is absent.
        /// </summary>
        private static void RemoveRelationship(IOrganizationService org, EntityMetadata metadata)
        {
            var relationshipSchemaName = $"{MasterIdAttribute}_{metadata.LogicalName}";
            var relationship = metadata.ManyToOneRelationships.FirstOrDefault(r => r.SchemaName == relationshipSchemaName);
            if (relationship == null)
            {
                return;
            }
            var request = new RetrieveDependenciesForDeleteRequest
            {
                ComponentType = 10, //relationship
                ObjectId = relationship.MetadataId.Value
            };
            var response = (RetrieveDependenciesForDeleteResponse)org.Execute(request);
            // Any dependency, such as a form or workflow using the Merged Into field, blocks
            // deletion and surfaces this message to the user.
            if (response.EntityCollection.Entities.Count > 0)
            {
                throw new InvalidPluginExecutionException("\"Merged Into\" field is still in use. Please remove this field from any forms, workflows etc. and try again");
            }
            var deleteRequest = new DeleteRelationshipRequest
            {
                Name = relationship.SchemaName
            };
            // Deletes the relationship by its schema name once no dependencies remain.
            org.Execute(deleteRequest);
        }
    }
}
