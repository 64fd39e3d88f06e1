/*
 * Keeps each legacy record linked to a modern master record while the legacy record is being
 * created. It skips records flagged as coming from Dynamics, then searches for an existing master
 * among the duplicates. If one is found, it folds the best values from the duplicates into that
 * master and updates it. Otherwise it maps the legacy record onto a new master and carries the
 * parent link across. In both paths it writes the master reference into the legacy record's lookup
 * before the record is saved.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class CreateLegacyRecordHandler : BaseLegacyOlmHandler, IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);
            var trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            var mc = new MetadataCache(org);
            if (context.MessageName != "Create")
                return;
            // The request shares the context's InputParameters collection, so changes made to
            // request.Target below land on the record being created.
            var request = new CreateRequest { Parameters = context.InputParameters };
            trace.Trace(request.Target);
            var legacyHandling = OrganizationServiceHelper.GetLegacyMapping(org, request.Target.LogicalName);

            // When the source attribute is absent or null, the record is treated as not coming
            // from Dynamics and processing continues.
            if (request.Target.Contains(legacyHandling.LegacySourceLocationAttrName))
            {
                var val = request.Target.GetAttributeValue<OptionSetValue>(legacyHandling.LegacySourceLocationAttrName);
                if (val != null && val.Equals(new OptionSetValue(legacyHandling.DynamicsSourceAttrValue))) // If it came from Dynamics, we don't want to "create it twice".
                {
                    return;
                }
            }

            legacyHandling.Lock(org);

            var duplicates = new List<Guid>();
            // A null result means no master matched; the out parameter replaces the empty list
            // created above.
            var master = FindMatchingMaster(org, request.Target, legacyHandling, mc, out duplicates);
            if (master != null)
            {
                // A service created with a null user id runs as the system user; the best-guess
                // calculation gets it alongside the caller's service.
                var systemOrg = factory.CreateOrganizationService(null);
                var overrideEntity = GetOverrideEntity(org, mc, request.Target.LogicalName, legacyHandling, (Guid)master);
                var best = OrganizationServiceHelper.CalculateBestGuessMaster(org, context, systemOrg, mc, legacyHandling, request.Target, duplicates, true, overrideEntity);
                var typedBest = OrganizationServiceHelper.ConvertToEntityType(best, org, mc, new Entity(legacyHandling.ModernLogicalName, (Guid)master));
                var updatedMaster = CalculateMasterUpdate(org, typedBest, mc);
                if (updatedMaster.Attributes.Any())
                    org.Update(updatedMaster);
                request.Target[legacyHandling.LookupAttrName] = typedBest.ToEntityReference();
            }
            else
            {
                var childToCreateMaster = OrganizationServiceHelper.MapEntity(org, mc, request.Target, legacyHandling.ModernLogicalName);
                // The parent link is copied only when the mapping defines both a parent mapping
                // and a lookup field and the legacy record actually points at a parent. The parent
                // legacy record's own master lookup then becomes the new master's parent.
                if (legacyHandling.ParentLegacyMapping != null &&
                    !string.IsNullOrEmpty(legacyHandling.ParentLegacyLookupField) &&
                    request.Target.GetAttributeValue<EntityReference>(legacyHandling.ParentLegacyLookupField) != null
                )
                {
                    var parentSetting = OrganizationServiceHelper.GetLegacyMapping(org, legacyHandling.ParentLegacyMapping.Id);
                    var parent = request.Target.GetAttributeValue<EntityReference>(legacyHandling.ParentLegacyLookupField);
                    // Only the parent's master lookup column is read; if the parent has none, the
                    // new master's parent field is set to null.
                    var masterParent = org.Retrieve(parentSetting.LegacyLogicalName, parent.Id, new ColumnSet(parentSetting.LookupAttrName));

                    childToCreateMaster[legacyHandling.MasterParentLookupField] = masterParent.GetAttributeValue<EntityReference>(parentSetting.LookupAttrName);

                }

                // Apply metadata restrictions before sending it to the master create
                ApplyMetadataRestrictions(childToCreateMaster, mc);

                childToCreateMaster.Id = OrganizationServiceHelper.CreateWithStateCode(org, childToCreateMaster);
                request.Target[legacyHandling.LookupAttrName] = childToCreateMaster.ToEntityReference();
            }
        }
    }
}
