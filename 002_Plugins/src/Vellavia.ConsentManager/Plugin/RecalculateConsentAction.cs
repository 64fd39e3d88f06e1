/*
 * Custom action handler that passes the Target entity reference to
 * ConsentUtilities.RecalculatePermissions, using a system-level service.
 */
using System;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace Vellavia.ConsentManager
{
  public class RecalculateConsentAction : IPlugin
  {
    public void Execute(IServiceProvider serviceProvider)
    {
      var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

      var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
      var systemOrg = factory.CreateOrganizationService(null);

      var target = (EntityReference)context.InputParameters["Target"];

      ConsentUtilities.RecalculatePermissions(systemOrg, target);
    }
  }
}
