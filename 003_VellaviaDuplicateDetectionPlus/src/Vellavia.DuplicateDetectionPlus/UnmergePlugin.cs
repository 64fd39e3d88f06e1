/*
 * When a record is set to state 0 and its pre-image holds a vellavia_masterid attribute, clears
 * that master link in the update target. It depends on a pre-entity image registered under the
 * name "PreImage".
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Extensions;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus
{
    public class UnmergePlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(executionContext.UserId);
            
            var updateRequest = new UpdateRequest
            {
                Parameters = executionContext.InputParameters
            };

            var preImage = executionContext.PreEntityImages["PreImage"];
            // The state code is null when the update does not include statecode, and a null never
            // equals 0, so such updates leave the master link alone.
            var stateCode = updateRequest.Target.GetAttributeValue<OptionSetValue>("statecode");

            if (stateCode?.Value == 0 && preImage.Contains("vellavia_masterid"))
            {
                updateRequest.Target["vellavia_masterid"] = null;
            }
        }
    }
}
