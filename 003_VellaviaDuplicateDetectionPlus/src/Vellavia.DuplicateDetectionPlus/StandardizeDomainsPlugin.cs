/*
 * Create and Update plugin that fills each configured domain field's standardized attribute on the
 * incoming record. It uses that field's Extract of the source value. Domain field settings are
 * read through the system service. Messages other than Create and Update are ignored. The record
 * in the input parameters is changed in place, and nothing is written back through the service.
 */
using Vellavia.DuplicateDetectionPlus.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Vellavia.DuplicateDetectionPlus
{
    public class StandardizeDomainsPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            /* Create the organization service on behalf of the system */
            IPluginExecutionContext pluginExecutionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService systemOrg = serviceFactory.CreateOrganizationService(null);

            if (pluginExecutionContext.MessageName == "Create")
            {
                // Wrapping InputParameters in a typed request lets its Target property read the
                // incoming entity.
                HandleCreate(systemOrg, new CreateRequest()
                {
                    Parameters = pluginExecutionContext.InputParameters
                });
            }
            else if (pluginExecutionContext.MessageName == "Update")
            {
                HandleUpdate(systemOrg, new UpdateRequest()
                {
                    Parameters = pluginExecutionContext.InputParameters
                });
            }
        }


        private void HandleCreate(IOrganizationService systemOrg, CreateRequest createRequest)
        {
            StandardizeDomains(systemOrg, createRequest.Target);
        }

        private void HandleUpdate(IOrganizationService systemOrg, UpdateRequest updateRequest)
        {
            StandardizeDomains(systemOrg, updateRequest.Target);
        }

        private void StandardizeDomains(IOrganizationService systemOrg, Entity target)
        {
            var domainFields = DomainField.GetDomainFields(systemOrg, target.LogicalName);

            foreach (var domainField in domainFields)
            {
                var sourceFieldName = domainField.AttributeName;
                // Only source fields present in this request are handled, so an Update that leaves
                // the source out keeps the stored destination.
                if (!target.Contains(sourceFieldName))
                {
                    continue;
                }

                string sourceEmailAddress = target.GetAttributeValue<string>(sourceFieldName);
                var destinationFieldName = domainField.StandardizedAttributeName;

                /* We don't want to overwrite what the user has typed in */
                if (target.Contains(destinationFieldName))
                {
                    continue;
                }

                // A cleared source also clears the destination; for example, emptying an email
                // field blanks its standardized domain.
                if (sourceEmailAddress == null)
                {
                    target[destinationFieldName] = null;
                }
                else
                {
                    target[destinationFieldName] = domainField.Extract(sourceEmailAddress);
                }
            }
        }
    }
}
