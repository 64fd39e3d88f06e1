/*
 * Answers a request that carries a LicenseKey input by decoding the key with
 * LicenseVerifier.GetLicenseExpiry for the current organisation and returning Valid and Expires
 * outputs.
 */
using System;
using Microsoft.Xrm.Sdk;

namespace Vellavia.ConsentManager
{
    public class CheckLicenseKeyPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext) serviceProvider.GetService(typeof (IPluginExecutionContext));
            var organisationServiceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof (IOrganizationServiceFactory));
            var organisationService = organisationServiceFactory.CreateOrganizationService(null);
            var key = (string)context.InputParameters["LicenseKey"];
            var expiry = LicenseVerifier.GetLicenseExpiry(organisationService, key);
            // A key that cannot be decoded yields Valid false and Expires DateTime.MinValue. A key
            // that decodes is reported valid with its date, even when that date has already
            // passed, because no comparison with the current time is made here.
            if (!expiry.HasValue)
            {
                context.OutputParameters["Valid"] = false;
                context.OutputParameters["Expires"] = DateTime.MinValue;
                return;
            }
            context.OutputParameters["Valid"] = true;
            context.OutputParameters["Expires"] = expiry.Value;
        }
    }
}
