/*
 * Plugin that, on an Update message, reads the "QueuedRequests" shared variable and runs a
 * vellavia_TriggerRecalculation request for each record listed there. The list is one string of
 * entries separated by '|', each written as id=logicalName, and the request gets RecordId and
 * LogicalName. Requests run one after another through a service created for the calling user.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.WebServiceClient;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class ProcessQueuedOlmRequestsHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // The service acts as context.UserId, so each recalculation request runs with that
            // user's permissions.
            IOrganizationService service = serviceFactory.CreateOrganizationService(context.UserId);

            ITracingService tracer = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            tracer.TraceWithTimestamp("Checking for queued requests");

            // The trace is written before this check; any other message, or a context with no
            // queue shared, returns without doing anything.
            if (context.MessageName != "Update" || !context.SharedVariables.ContainsKey("QueuedRequests"))
                return;

            var queuedRequests = context.SharedVariables["QueuedRequests"] as string;

            // Example: "A=account|B=contact" yields two entries, A with account and B with
            // contact.
            var dirtyRecords = queuedRequests.Split('|').ToList();

            tracer.TraceWithTimestamp($"{dirtyRecords.Count} queued requests found - {queuedRequests}");

            foreach (var record in dirtyRecords)
            {
                // Each entry must contain '=', or reading recordChunks[1] throws
                // IndexOutOfRangeException; any parts after a second '=' are ignored.
                var recordChunks = record.Split('=');
                var recordId = recordChunks[0];
                var logicalName = recordChunks[1];

                var request = new OrganizationRequest("vellavia_TriggerRecalculation");

                request["RecordId"] = recordId;
                request["LogicalName"] = logicalName;

                // Executed one at a time, so an exception from one request stops the entries after
                // it.
                service.Execute(request);
            }
        }
    }
}
