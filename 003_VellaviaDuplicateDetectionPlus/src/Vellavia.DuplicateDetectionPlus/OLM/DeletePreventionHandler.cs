/*
 * Blocks every Delete on the entities it is registered for by throwing, which cancels the
 * operation and shows the message to the user; other messages pass through untouched.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Microsoft.Xrm.Sdk;
using System;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class DeletePreventionHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);

            if (context.MessageName != "Delete")
                return;
            throw new InvalidPluginExecutionException("Deletion of this record is disabled by the vellavia duplicare OLM system.");
        }
    }
}
