/*
 * Stops a merge of two modern child records whose master-parent lookups point at different
 * parents, so merged records stay under one hierarchy parent. The mapping is looked up by the
 * merge target's entity name. Entities without a mapping, a parent mapping or a master parent
 * field are let through. Both records are read with only that lookup column.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class MergeVerificationHander : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);
            var tracing = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            if (context.MessageName != "Merge")
            {
                return;
            }

            var mergeRequest = new MergeRequest { Parameters = context.InputParameters };
            var legacyHandling = OrganizationServiceHelper.GetLegacyMapping(org, mergeRequest.Target.LogicalName);
            if (legacyHandling == null || legacyHandling.ParentLegacyMapping == null || legacyHandling.MasterParentLookupField == null)
            { // This is prevented by the OLM not being activated or not being a child entity.
                return;
            }
            var targetRecord = org.Retrieve(mergeRequest.Target.LogicalName, mergeRequest.Target.Id, new ColumnSet(legacyHandling.MasterParentLookupField));
            var subordinateRecord = org.Retrieve(mergeRequest.Target.LogicalName, mergeRequest.SubordinateId, new ColumnSet(legacyHandling.MasterParentLookupField));
            var masterParentRefTarget = targetRecord.GetAttributeValue<EntityReference>(legacyHandling.MasterParentLookupField);
            var masterParentRefSubordinate = subordinateRecord.GetAttributeValue<EntityReference>(legacyHandling.MasterParentLookupField);
            // A missing lookup becomes Guid.Empty, so a merge is refused only when both sides have
            // a parent and the parents differ: target parent A with subordinate parent B throws,
            // while A with no parent, or A with A, is allowed.
            var masterParentTargetId = masterParentRefTarget == null ? Guid.Empty : masterParentRefTarget.Id;
            var masterParentSubordinateId = masterParentRefSubordinate == null ? Guid.Empty : masterParentRefSubordinate.Id;
            if (masterParentTargetId != Guid.Empty && masterParentSubordinateId != Guid.Empty && masterParentTargetId != masterParentSubordinateId)
            {
                // The trace lines are written before the exception so the plugin trace log shows
                // which records and parents caused the refusal.
                tracing.Trace("Merge target: {0}", mergeRequest.Target.Id);
                tracing.Trace("Merge subordinate: {0}", mergeRequest.SubordinateId);
                tracing.Trace("Master Parent Lookup Field for {0}: {1}", mergeRequest.Target.LogicalName, legacyHandling.MasterParentLookupField);
                tracing.Trace("Target parent: {0}", targetRecord.GetAttributeValue<EntityReference>(legacyHandling.MasterParentLookupField)?.Id.ToString() ?? "null");
                tracing.Trace("Subordinate parent: {0}", subordinateRecord.GetAttributeValue<EntityReference>(legacyHandling.MasterParentLookupField)?.Id.ToString() ?? "null");
                // Throwing InvalidPluginExecutionException rolls back the merge and returns this
                // message to the caller.
                throw new InvalidPluginExecutionException("Merging of these records is prevented by the vellavia duplicare OLM system as it doesn't adhere to enforced hierarchy.");
            }
        }
    }
}
