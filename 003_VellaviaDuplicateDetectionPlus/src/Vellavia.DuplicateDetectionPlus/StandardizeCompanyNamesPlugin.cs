/*
 * Fills standardized company-name attributes on records being created or updated. For each
 * company-name field configured for the target's entity, it writes the parsed business name into
 * the paired standardized attribute. Field definitions are looked up through an organization
 * service created for the system user. Messages other than Create and Update do nothing.
 */
using System;
using Vellavia.DuplicateDetectionPlus.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Extensions;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus
{
    public class StandardizeCompanyNamesPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(null);

            // The raw input parameters are wrapped in a typed request so that Target can be read
            // as an Entity.
            if (executionContext.MessageName == "Create")
            { 
                HandleCreate(systemOrg, new CreateRequest
                {
                    Parameters = executionContext.InputParameters,
                });
            }
            else
            {
                if (executionContext.MessageName == "Update")
                { 
                    HandleUpdate(systemOrg, new UpdateRequest
                    {
                        Parameters = executionContext.InputParameters,
                    });
                }
            }
        }

    

        private void HandleCreate(IOrganizationService systemOrg, CreateRequest createRequest)
        {
            StandardizeCompanyNames(systemOrg, createRequest.Target);
        }

        private void HandleUpdate(IOrganizationService systemOrg, UpdateRequest updateRequest)
        {
            StandardizeCompanyNames(systemOrg, updateRequest.Target);
        }

        private void StandardizeCompanyNames(IOrganizationService systemOrg, Entity target)
        {
            var fields = CompanyNameField.GetCompanyNameFields(systemOrg, target.LogicalName);

            foreach (var field in fields)
            {
                var fieldName = field.AttributeName;
               
                // On Update, a field absent from the target was not changed, so its standardized
                // value is left alone.
                if (!target.Contains(fieldName))
                {
                    continue;
                }

                var companyName = target.GetAttributeValue<string>(fieldName);
                var standardizedCompanyNameField = field.StandardizedAttributeName;

                // A standardized value already present in the target is kept and never overwritten
                // by the parsed one.
                if (target.Contains(standardizedCompanyNameField))
                {
                    continue;
                }

                // Clearing the company name also clears its standardized counterpart.
                if (companyName == null)
                {
                    target[standardizedCompanyNameField] = null;
                }
                else
                {
                    target[standardizedCompanyNameField] = field.Parse(companyName).BusinessName;
                }
            }
        }
    }
}
