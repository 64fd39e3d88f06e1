/*
 * Runs a multi-record merge as a custom action. It parses the JSON merge options from the input
 * and lets an optional IgnoreExclusions parameter override them. It then asks
 * MultiRecordQuickMergeQueue for the queued requests and executes them one by one, unless the
 * queue reported warnings.
 */
using Vellavia.DuplicateDetectionPlus.Models.QueueModels;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using System;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus
{
    public class MultiRecordMergeAction : IPlugin
    {

        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);
            var system = factory.CreateOrganizationService(null);

            var metadataCache = new MetadataCache(org);

            var json = (string)context.InputParameters["JsonString"];

            var options = JsonConvert.DeserializeObject<MergeRuleMaster>(json);

            if (context.InputParameters.ContainsKey("IgnoreExclusions")) options.IgnoreExclusions = Convert.ToBoolean(context.InputParameters["IgnoreExclusions"]);

            // A null or empty QuickMergeCandidateIds gives false here, because the lifted
            // comparison of null with 0 is false.
            bool isQuick = options.QuickMergeCandidateIds?.Length > 0;

            var result = new MultiRecordQuickMergeQueue().GetMultiRecordMergeQueue(context, org, system, metadataCache, options, null, isQuick);

            // Any warning stops the whole merge: none of the queued requests run, and only this
            // message is returned.
            if (result.Warnings.Count > 0)
            {
                context.OutputParameters["OutputMessage"] = "Existing exclusion";
            }
            else
            {
                foreach (var request in result.QueuedRequests)
                {
                    // Each queued request says whether it runs under the system service or as the
                    // calling user.
                    if (request.System) system.Execute(request.Request);
                    else org.Execute(request.Request);
                }
            }
        }
    }
}
