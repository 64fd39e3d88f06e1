/*
 * Stops a consent record from being created for a lead that is not active. On Create, if the
 * target names a consented lead, the lead's statecode is read as the calling user. Any value other
 * than 0 makes the plugin throw. Other messages pass through without any check.
 */
using Vellavia.ConsentManager;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;

namespace Vellavia.ConsentManager
{
    public class ValidCreationOfConsentPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var userOrg = factory.CreateOrganizationService(context.UserId);
            var systemOrg = factory.CreateOrganizationService(null);
            try
            {
                if (context.MessageName == "Create")
                {
                    var target = ((Entity)context.InputParameters["Target"]);
                    // Targets without the lead attribute are not checked.
                    if (target.Contains("vellavia_consentedlead")) {
                        var leadRef = target.GetAttributeValue<EntityReference>("vellavia_consentedlead");
                        // Reading as the calling user means a lead that user cannot read fails
                        // here, and that error is wrapped by the catch below.
                        var lead = userOrg.Retrieve("lead", leadRef.Id, new ColumnSet("statecode"));
                        if(lead.GetAttributeValue<OptionSetValue>("statecode").Value != 0) {
                            throw new InvalidPluginExecutionException("You cannot create or withdraw consent for an inactive lead");
                        }
                    }
                }
            }
            catch (InvalidPluginExecutionException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Unexpected errors become InvalidPluginExecutionException with the stack trace as
                // the message, while the inactive-lead message above is rethrown as is.
                throw new InvalidPluginExecutionException(e.StackTrace, e);
            }
        }
    }
}
