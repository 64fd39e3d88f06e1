/*
 * Dataverse plugin that closes a batch duplicate group and then counts it on its owning job. The
 * "Skip" input decides how the group is closed. A skipped group gets the custom status code. A
 * resolved group gets status code 2 and has its auto-merge action and failure text blanked. The
 * group update runs as the calling user. The job lookup and the counter update run through the
 * system service, so the increment does not depend on the user's access to the job.
 */
using Vellavia.DuplicateDetectionPlus.Entities;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ResolveDuplicateGroupAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            /* Create the organization services on behalf of the user and of the system */
            IPluginExecutionContext pluginExecutionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService userOrg = serviceFactory.CreateOrganizationService(pluginExecutionContext.UserId);
            IOrganizationService systemOrg = serviceFactory.CreateOrganizationService(null);

            // Both the "Skip" and "Target" inputs must be present; the cast fails if "Skip" is
            // missing or is not a bool.
            bool skip = (bool)pluginExecutionContext.InputParameters["Skip"];
            var target = (EntityReference)pluginExecutionContext.InputParameters["Target"];

            if (skip)
            {
                userOrg.Update(new Entity(target.LogicalName, target.Id)
                {
                    ["statecode"] = new OptionSetValue((int)vellavia_batchduplicategroupState.Inactive),
                    ["statuscode"] = new OptionSetValue(888880000) //Skipped
                });
            }
            else
            {
                // Only this branch blanks the auto-merge fields; a skipped group keeps whatever
                // they held.
                userOrg.Update(new Entity(target.LogicalName, target.Id)
                {
                    ["vellavia_automergeactions"] = "",
                    ["vellavia_automergefailures"] = "",
                    ["statecode"] = new OptionSetValue((int)vellavia_batchduplicategroupState.Inactive),
                    ["statuscode"] = new OptionSetValue(2)
                });
            }

            /* Increment number of resolved groups */
            var query = new QueryExpression(vellavia_batchduplicatedetectionjob.EntityLogicalName);
            query.ColumnSet = new ColumnSet(
                vellavia_batchduplicatedetectionjob.Fields.vellavia_batchduplicatedetectionjobId,
                vellavia_batchduplicatedetectionjob.Fields.vellavia_ResolvedGroups);
            // Joins the job to its groups through the group's job lookup and keeps only the target
            // group, so the query yields the job that owns it.
            var link = query.AddLink(vellavia_batchduplicategroup.EntityLogicalName, vellavia_batchduplicatedetectionjob.Fields.vellavia_batchduplicatedetectionjobId,
                vellavia_batchduplicategroup.Fields.vellavia_BatchDuplicateDetectionJob);
            link.LinkCriteria.AddCondition(vellavia_batchduplicategroup.Fields.vellavia_batchduplicategroupId, ConditionOperator.Equal, target.Id);

            // Single throws unless exactly one job owns the group.
            var batchDuplicateDetectionJob = systemOrg.RetrieveMultiple(query).Entities.Single();

            // GetAttributeValue<int> reads a missing count as 0, so an empty counter becomes 1
            // after the first resolved group.
            systemOrg.Update(new Entity(vellavia_batchduplicatedetectionjob.EntityLogicalName, batchDuplicateDetectionJob.Id)
            {
                [vellavia_batchduplicatedetectionjob.Fields.vellavia_ResolvedGroups] = batchDuplicateDetectionJob.GetAttributeValue<int>(vellavia_batchduplicatedetectionjob.Fields.vellavia_ResolvedGroups) + 1
            });
        }
    }
}
