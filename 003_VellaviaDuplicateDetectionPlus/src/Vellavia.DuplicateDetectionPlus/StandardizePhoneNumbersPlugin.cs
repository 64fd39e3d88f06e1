/*
 * Normalizes phone-number attributes on records being created or updated. For each phone field
 * configured for the target's entity, it reformats the submitted number and stores a standardized
 * form in the paired attribute. Field definitions come through a system-user organization service.
 * Messages other than Create and Update are ignored.
 */
using System;
using Vellavia.DuplicateDetectionPlus.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Extensions;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus
{
    public class StandardizePhoneNumbersPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(null);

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
            StandardizePhoneNumbers(systemOrg, createRequest.Target);
        }

        private void HandleUpdate(IOrganizationService systemOrg, UpdateRequest updateRequest)
        {
            StandardizePhoneNumbers(systemOrg, updateRequest.Target);
        }

        private void StandardizePhoneNumbers(IOrganizationService systemOrg, Entity target)
        {
            var fields = PhoneNumberField.GetPhoneNumberFields(systemOrg, target.LogicalName);

            foreach (var field in fields)
            {
                var fieldName = field.AttributeName;
               
                // Fields not present in the target are skipped, so an Update only touches the
                // numbers it actually carries.
                if (!target.Contains(fieldName))
                {
                    continue;
                }

                var phoneNumber = target.GetAttributeValue<string>(fieldName);
                var standardizedPhoneNumberField = field.StandardizedAttributeName;

                // When the caller already supplies the standardized attribute, both it and the
                // original number are left exactly as submitted.
                if (target.Contains(standardizedPhoneNumberField))
                {
                    continue;
                }

                // A cleared number clears its standardized attribute as well.
                if (phoneNumber == null)
                {
                    target[standardizedPhoneNumberField] = null;
                }
                else
                {
                    // One Format call yields both values. Its return value replaces the submitted
                    // number in the target, and its out value is stored as the standardized form.
                    target[fieldName] = field.Format(phoneNumber, out var standardizedValue);
                    target[standardizedPhoneNumberField] = standardizedValue;
                }
            }
        }
    }
}
