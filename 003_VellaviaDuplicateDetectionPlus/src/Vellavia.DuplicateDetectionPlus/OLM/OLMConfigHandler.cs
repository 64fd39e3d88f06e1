/*
 * Reacts to changes on legacy mapping configuration records by adding, removing, enabling or
 * disabling the plugin steps that drive legacy-to-master syncing. Creating or activating a mapping
 * checks the licence, disables the matching duplicate-prevention step and registers create,
 * update, delete and, for account, contact and lead, merge steps. Deleting or deactivating a
 * mapping reverses this. HandleStep looks steps up by name and plugin type, so the names built
 * when adding must match those built when removing.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class OLMConfigHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);
            // StartsWith also admits SetState variants such as SetStateDynamicEntity, which are
            // handled the same way.
            if (context.MessageName != "Create" && context.MessageName != "Update" && context.MessageName != "Delete" && !context.MessageName.StartsWith("SetState"))
            {
                return;
            }
            LegacyMapping setting = null;
            if (context.MessageName == "Create" || context.MessageName.StartsWith("SetState"))
            {
                if (context.MessageName == "Create")
                {
                    // Licence checks guard only creation and activation; deactivation and deletion
                    // carry no check, so an unlicensed organisation can still tear its steps down.
                    CheckAuthorisation(context, org);
                    var request = new CreateRequest { Parameters = context.InputParameters };
                    // On Create the mapping is built from the incoming target attributes rather
                    // than being read back from the store.
                    setting = new LegacyMapping(request.Target);
                }
                else
                {
                    var request = new SetStateRequest { Parameters = context.InputParameters };
                    if (request.State.Value == 0 /* active */)
                    {
                        CheckAuthorisation(context, org);
                        // Activation reads the stored mapping by id, because a SetState request
                        // carries only the record reference and the new state.
                        setting = OrganizationServiceHelper.GetLegacyMapping(org, request.EntityMoniker.Id);
                    }
                }
                if (setting != null)
                {
                    HandleStep(org, null, null, "Prevent importing duplicate " + setting.LegacyLogicalName, PluginRegistration.GetPluginType<DuplicateDetectionAction>(org).Id, StepAction.Disable);
                    HandleStep(org, "Create", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<CreateLegacyRecordHandler>(org).Id, StepAction.Add);
                    HandleStep(org, "Update", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<UpdateLegacyRecordHandler>(org).Id, StepAction.Add);
                    // This is the only step registered at post-operation; the rest use
                    // HandleStep's pre-operation default.
                    HandleStep(org, "Create", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<CreateOrUpdateMasterRecordHandler>(org).Id, StepAction.Add, PluginRegistration.PostOperationStage);
                    HandleStep(org, "Update", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<CreateOrUpdateMasterRecordHandler>(org).Id, StepAction.Add);
                    HandleStep(org, "Delete", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<DeletePreventionHandler>(org).Id, StepAction.Add);
                    HandleStep(org, "Delete", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<DeletePreventionHandler>(org).Id, StepAction.Add);
                    if (setting.ModernLogicalName == "account" || setting.ModernLogicalName == "contact" || setting.ModernLogicalName == "lead") {
                        HandleStep(org, "Merge", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<MergeVerificationHander>(org).Id, StepAction.Add);
                    }
                }
            }
            // A SetState message enters both blocks: state 0 acts in the first block and state 1
            // in this one, because the other state leaves setting null in each.
            if (context.MessageName == "Delete" || context.MessageName.StartsWith("SetState"))
            {
                if (context.MessageName == "Delete")
                {
                    // A delete target is only a reference, so the mapping is read from the
                    // pre-image, which must be registered under the name PreImage or this lookup
                    // throws.
                    setting = new LegacyMapping(context.PreEntityImages["PreImage"]);
                }
                else
                {
                    var request = new SetStateRequest { Parameters = context.InputParameters };
                    // Reset so a mapping loaded by an activation above is not torn down again
                    // here.
                    setting = null;
                    if (request.State.Value == 1)
                    {
                        setting = OrganizationServiceHelper.GetLegacyMapping(org, request.EntityMoniker.Id);
                    }
                }
                if (setting != null)
                {
                    HandleStep(org, null, null, "Prevent importing duplicate " + setting.LegacyLogicalName, PluginRegistration.GetPluginType<DuplicateDetectionAction>(org).Id, StepAction.Enable);
                    HandleStep(org, "Create", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<CreateLegacyRecordHandler>(org).Id, StepAction.Remove);
                    HandleStep(org, "Update", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<UpdateLegacyRecordHandler>(org).Id, StepAction.Remove);
                    // Removal doesn't pass the post-operation stage, since HandleStep matches
                    // steps only by name and plugin type.
                    HandleStep(org, "Create", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<CreateOrUpdateMasterRecordHandler>(org).Id, StepAction.Remove);
                    HandleStep(org, "Update", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<CreateOrUpdateMasterRecordHandler>(org).Id, StepAction.Remove);
                    HandleStep(org, "Delete", setting.LegacyLogicalName, null, PluginRegistration.GetPluginType<DeletePreventionHandler>(org).Id, StepAction.Remove);
                    HandleStep(org, "Delete", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<DeletePreventionHandler>(org).Id, StepAction.Remove);
                    if (setting.ModernLogicalName == "account" || setting.ModernLogicalName == "contact" || setting.ModernLogicalName == "lead") {
                        HandleStep(org, "Merge", setting.ModernLogicalName, null, PluginRegistration.GetPluginType<MergeVerificationHander>(org).Id, StepAction.Remove);
                    }
                }
            }
        }

        /// <summary>
        /// Finds steps by name and plugin type and applies one action. Add creates a synchronous
        /// step only when none matches, so activating a mapping twice doesn't duplicate steps.
        /// Remove deletes every match, and Enable and Disable set statecode on each match. Add with
        /// an existing match does nothing.
        /// </summary>
        private void HandleStep(IOrganizationService org, string messageName, string entityLogicalName, string stepName, Guid pluginId, StepAction action, int stage = PluginRegistration.PreOperationStage)
        {
            // Named steps skip this; otherwise the name is derived, so "Update" and "contact" give
            // "Update of contact".
            if (String.IsNullOrEmpty(stepName))
            {
                stepName = $"{messageName} of {entityLogicalName}";
            }
            var query = new QueryByAttribute("sdkmessageprocessingstep");
            query.AddAttributeValue("name", stepName);
            query.AddAttributeValue("plugintypeid", pluginId);
            // An empty column set returns only ids, which is all that Remove and the statecode
            // update need.
            query.ColumnSet = new ColumnSet();
            var existingSteps = org.RetrieveMultiple(query);
            if (action == StepAction.Add && existingSteps.Entities.Count == 0)
            {
                // Message and filter are looked up from messageName and entityLogicalName, so Add
                // needs both set; only the enable/disable calls pass them as null.
                var step = new Entity("sdkmessageprocessingstep")
                {
                    ["asyncautodelete"] = false,
                    ["invocationsource"] = new OptionSetValue(0),
                    ["mode"] = new OptionSetValue(0),
                    ["name"] = stepName,
                    ["plugintypeid"] = new EntityReference("plugintype", pluginId),
                    ["rank"] = 1,
                    ["sdkmessageid"] = PluginRegistration.GetMessage(org, messageName).ToEntityReference(),
                    ["sdkmessagefilterid"] = PluginRegistration.GetMessageFilter(org, messageName, entityLogicalName).ToEntityReference(),
                    ["stage"] = new OptionSetValue(stage),
                    ["supporteddeployment"] = new OptionSetValue(0)
                };
                step.Id = org.Create(step);
                SolutionHelper.AddUnmanagedSolutionComponent(org, step);
            }
            else if (action == StepAction.Remove)
            {
                foreach (var step in existingSteps.Entities)
                {
                    org.Delete(step.LogicalName, step.Id);
                }
            }
            else if (action == StepAction.Disable || action == StepAction.Enable)
            {
                foreach (var step in existingSteps.Entities)
                {
                    // statecode 1 disables a step and 0 enables it; only that attribute is sent,
                    // because the retrieved entity holds nothing but its id.
                    step["statecode"] = new OptionSetValue(action == StepAction.Disable ? 1 : 0);
                    org.Update(step);
                }
            }
        }

        private void CheckAuthorisation(IPluginExecutionContext context, IOrganizationService org)
        {
            // A missing global configuration is treated as an unlicensed install; otherwise the
            // auth object decides whether OLM is covered.
            var globalConfig = OrganizationServiceHelper.GetGlobalConfig(org) ?? throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            var authTest = new AuthenticationObject(context, org, globalConfig);
            if (!authTest.OLMAuthorised)
            {
                throw new InvalidPluginExecutionException("Your vellavia duplicare™ license doesn't include the ability to use OLM");
            }
        }
    }
}
