/*
 * Maintains phone number standardization for configuration records that name an entity and a
 * phone-format string attribute. Creating or activating a configuration checks the license,
 * creates a companion standardized field, and registers or extends the Create and Update steps for
 * StandardizePhoneNumbersPlugin. Deleting or deactivating a configuration removes its step
 * coverage and the companion field. The record carries the entity name, the source attribute name
 * and the created field's name between these paths. ConfigPluginStep looks at the other
 * configurations, so all phone fields of one entity share its steps.
 */
using System;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus
{
    public class PhoneFieldConfigHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext) serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);
            var metadataCache = new MetadataCache(org);
            if (context.MessageName == "Create")
            {
                // Wrapping the input parameters in a CreateRequest reads the Target entity from
                // them, so the changes made to target below land on the incoming entity.
                var target = new CreateRequest
                {
                    Parameters = context.InputParameters
                }.Target;
                // Both checks run before any metadata is changed, so a rejected create leaves no
                // field or step behind.
                CheckAuthorisation(context, org);
                CheckForDuplicates(org, target);
                AddPhoneFieldFunctionality(org, metadataCache, target);
            }
            else if (context.MessageName == "Delete") 
            {
                // On Delete the input carries only a reference, so the names come from the
                // pre-image, which must be registered as PreImage.
                RemovePhoneFieldFunctionality(org, metadataCache, context.PreEntityImages["PreImage"]);
            }
            else if (context.MessageName == "SetStateDynamicEntity")
            {
                var request = new SetStateRequest
                {
                    Parameters = context.InputParameters
                };
                // Reads the stored names and statecode of the record whose state is being set.
                var phoneField = org.Retrieve(request.EntityMoniker, new ColumnSet("vellavia_entityname", "vellavia_attributename", "vellavia_standardizedattributename", "statecode"));
                // State 1 means the record is being deactivated, so its step coverage and
                // companion field are removed.
                if (request.State.Value == 1)
                {
                    RemovePhoneFieldFunctionality(org, metadataCache, phoneField);
                }
                else
                {
                    // Functionality is re-added only when the stored state is 1, so making an
                    // already active record active again does nothing.
                    if (phoneField.GetAttributeValue<OptionSetValue>("statecode").Value == 1)
                    {
                        CheckAuthorisation(context, org);
                        AddPhoneFieldFunctionality(org, metadataCache, phoneField);
                        // The request shares the context's parameter collection, so this status is
                        // written into the incoming request.
                        request.Status = new OptionSetValue(1);
                    }
                }
            }
          }

        /// <summary>
        /// Rejects a second configuration for the same entity and attribute; the record's own ID is
        /// excluded so it never matches itself.
        /// </summary>
        private void CheckForDuplicates(IOrganizationService org, Entity target)
        {
            var query = new QueryExpression("vellavia_phonenumberfield");
            query.Criteria.AddCondition("vellavia_entityname", ConditionOperator.Equal, target["vellavia_entityname"]);
            query.Criteria.AddCondition("vellavia_attributename", ConditionOperator.Equal, target["vellavia_attributename"]);
            query.Criteria.AddCondition("vellavia_phonenumberfieldid", ConditionOperator.NotEqual, target.Id);
            var exists = org.RetrieveMultiple(query).Entities.Any();
            if (exists)
            {
                throw new InvalidPluginExecutionException("A Phone Number Field is already defined for this attribute");
            }
        }

        /// <summary>
        /// Checks that the entity exists and that the attribute is a string with Phone format; each
        /// failure throws with its reason. It then creates the standardized field, records its name
        /// on the config and makes sure the plugin steps cover the attribute.
        /// </summary>
        private void AddPhoneFieldFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity config)
        {
            string entityName = config.GetAttributeValue<string>("vellavia_entityname");
            EntityMetadata entityMetadata = metadataCache.GetEntityMetadata(entityName);
            if (entityMetadata == null) throw new InvalidPluginExecutionException($"Unknown entity name {entityName}");

            string attributeName = config.GetAttributeValue<string>("vellavia_attributename");
            AttributeMetadata attributeMetadata = entityMetadata.GetAttribute(attributeName);
            if (attributeMetadata == null) throw new InvalidPluginExecutionException($"Unknown attribute name {attributeName}");

            if (attributeMetadata.AttributeTypeName != AttributeTypeDisplayName.StringType)
                throw new InvalidPluginExecutionException($"Attribute {attributeName} is a {attributeMetadata.AttributeTypeName.Value} field, expected String");

            var stringAttributeMetadata = (StringAttributeMetadata) attributeMetadata;
            if (stringAttributeMetadata.FormatName != StringFormatName.Phone)
                throw new InvalidPluginExecutionException(
                    $"Attribute {attributeName} is a {stringAttributeMetadata.FormatName} format field, expected Phone");

            // Storing the created field's name lets RemovePhoneFieldFunctionality find and delete
            // it later.
            config["vellavia_standardizedattributename"] =
                CreateField(org, stringAttributeMetadata);
            ConfigPluginStep(org, attributeMetadata, true);

            // Marks the configuration active on the passed entity; this method does not save it.
            config["statecode"] = new OptionSetValue(0);
            config["statuscode"] = new OptionSetValue(1);
        }

        /// <summary>
        /// Keeps one Create step and one Update step per entity, found by a name built from the
        /// entity and the message. With add true, it creates a missing step or adds the attribute
        /// to the Update step's filter. With add false, it narrows the Update filter to the fields
        /// that stay, or deletes the steps once none remain.
        /// </summary>
        private void ConfigPluginStep(IOrganizationService org, AttributeMetadata attr, bool add)
        {
            foreach (var message in new[] {"Create", "Update"})
            {
                string name = $"Standardize Phone Numbers for {attr.EntityLogicalName} ({message})";
                 
                var query = new QueryByAttribute("sdkmessageprocessingstep");
                query.AddAttributeValue("name", name);
                query.AddAttributeValue("plugintypeid", PluginRegistration.GetPluginType<StandardizePhoneNumbersPlugin>(org).Id);
                query.ColumnSet = new ColumnSet("filteringattributes");
                var ret = org.RetrieveMultiple(query);

                if (add && ret.Entities.Count == 0)
                {    
                    var step = new Entity("sdkmessageprocessingstep")
                    {
                        ["asyncautodelete"] = false,
                        ["invocationsource"] = new OptionSetValue(0),
                        ["mode"] = new OptionSetValue(0),
                        ["name"] = name,
                        ["plugintypeid"] = PluginRegistration.GetPluginType<StandardizePhoneNumbersPlugin>(org).ToEntityReference(),
                        ["rank"] = 1,
                        ["sdkmessageid"] = PluginRegistration.GetMessage(org, message).ToEntityReference(),
                        ["sdkmessagefilterid"] = PluginRegistration.GetMessageFilter(org, message, attr.EntityLogicalName).ToEntityReference(),
                        ["stage"] = new OptionSetValue(PluginRegistration.PreOperationStage),
                        ["supporteddeployment"] = new OptionSetValue(0),
                    };
                    // Only Update is filtered by attribute; the Create step fires on every create
                    // of the entity.
                    if (message == "Update") step["filteringattributes"] = attr.LogicalName;

                    step.Id = org.Create(step);
                    // The new step goes into the unmanaged solution, the same one CreateField
                    // uses.
                    SolutionHelper.AddUnmanagedSolutionComponent(org, step);
                }
                else {
                    // When adding, an existing Create step needs no change because it is not
                    // filtered by attribute.
                    if (add && message == "Update")
                    {
                        foreach (var target in ret.Entities) {
                            var splitAtts = target.GetAttributeValue<string>("filteringattributes").Split(',');
                            // Appends the attribute only if it is absent; for example, a filter of
                            // telephone1 gains telephone2 and becomes telephone1,telephone2.
                            if (!splitAtts.Contains(attr.LogicalName)) {
                                target["filteringattributes"] = string.Join(",", splitAtts.Add(attr.LogicalName));
                                org.Update(target);
                            }
                        }
                    }
                    else if (!add)
                    {
                        // The configuration being removed is excluded by attribute name, so the
                        // steps reflect only the fields that stay.
                        var remainingFields = PhoneNumberField.GetPhoneNumberFields(org, attr.EntityLogicalName)
                            .Where(field => field.AttributeName != attr.LogicalName);

                        var remaining = remainingFields.ToArray();

                        foreach (var target in ret.Entities) {
                            if (message == "Update") {
                                var atts = remaining.Select(field => field.AttributeName).ToArray();
                                // Example: with telephone1 and telephone2 configured and
                                // telephone2 removed, the Update filter becomes telephone1 and
                                // both steps stay; removing the last field deletes both steps
                                // below.
                                if (atts.Length > 0) {
                                    target["filteringattributes"] = string.Join(",", atts);
                                    org.Update(target);
                                    continue;
                                }
                            }

                            if (remaining.Length == 0)  {
                                org.Delete("sdkmessageprocessingstep", target.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the companion field with the source's max length and Phone format, not required
        /// and hidden from Advanced Find, in the unmanaged solution, and returns its logical name;
        /// for example, source telephone1 yields vellavia_standardizedtelno_telephone1.
        /// </summary>
        private string CreateField(IOrganizationService org, StringAttributeMetadata attr)
        {
            var newAttr = new StringAttributeMetadata
            {
                LogicalName = "vellavia_standardizedtelno_" + attr.LogicalName,
                DisplayName = new Label($"{attr.DisplayName.UserLocalizedLabel.Label} (Standardized)", 1033),
                Description = new Label(
                    $"A standardized version of the phone number in the {attr.LogicalName} field", 1033),
                FormatName = StringFormatName.Phone,
                MaxLength = attr.MaxLength,
                RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                SchemaName = "vellavia_StandardizedTelNo_" + attr.SchemaName,
                IsValidForAdvancedFind = new BooleanManagedProperty(false)
            };
            org.Execute(new CreateAttributeRequest
            {
                Attribute = newAttr,
                EntityName = attr.EntityLogicalName,
                SolutionUniqueName = SolutionHelper.GetUnmanagedSolution(org).Name
            });

            return newAttr.LogicalName;
        }

        /// <summary>
        /// Undoes AddPhoneFieldFunctionality as far as the metadata still allows. An unknown entity
        /// ends it silently, step cleanup runs only if the source attribute still exists, and the
        /// companion field is deleted only if it is found.
        /// </summary>
        private void RemovePhoneFieldFunctionality(IOrganizationService org, MetadataCache metadataCache, Entity target)
        {
            string entityName = target.GetAttributeValue<string>("vellavia_entityname");
            EntityMetadata entityMetadata = metadataCache.GetEntityMetadata(entityName);
            if (entityMetadata == null)
                return;

            string attributeName = target.GetAttributeValue<string>("vellavia_attributename");
            AttributeMetadata attributeMetadata = entityMetadata.GetAttribute(attributeName);
            if (attributeMetadata != null) {
                ConfigPluginStep(org, attributeMetadata, false);
            }

            string standardizedName = target.GetAttributeValue<string>("vellavia_standardizedattributename");
            AttributeMetadata standardizedField = entityMetadata.GetAttribute(standardizedName);
            if (standardizedField != null)
                DeleteField(org, standardizedField);
        }

        private void DeleteField(IOrganizationService org, AttributeMetadata attr)
        {
            org.Execute(new DeleteAttributeRequest
            {
                EntityLogicalName = attr.EntityLogicalName,
                LogicalName = attr.LogicalName
            });
        }

        /// <summary>
        /// Requires the global configuration record and a license that permits standardization; if
        /// either is missing, it throws and the operation stops.
        /// </summary>
        private void CheckAuthorisation(IPluginExecutionContext context, IOrganizationService org)
        {
            Entity globalConfig = OrganizationServiceHelper.GetGlobalConfig(org) ?? throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            var authObj = new AuthenticationObject(context, org, globalConfig);
            if (!authObj.StandardizationAuthorised)
                throw new InvalidPluginExecutionException("Your vellavia duplicare™ license doesn't include the ability to use standardization");
        }
    }
}
