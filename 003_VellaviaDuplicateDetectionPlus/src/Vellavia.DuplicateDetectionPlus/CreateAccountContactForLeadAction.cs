/*
 * Creates or links an account and a contact for one or more leads, then points those leads at
 * them, running as the calling user. Its inputs are optional new Account and Contact records,
 * optional existing AccountId and ContactId references, and a comma-separated LeadIds string. The
 * account is created first so that the contact can name it as parent. The account's primary
 * contact is set afterwards when both records are new.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class CreateAccountContactForLeadAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));

            IOrganizationService service = factory.CreateOrganizationService(context.UserId);

            Entity accountEntity = (Entity)context.InputParameters["Account"];
            EntityReference accountReference = (EntityReference)context.InputParameters["AccountId"];
            Entity contactEntity = (Entity)context.InputParameters["Contact"];
            EntityReference contactReference = (EntityReference)context.InputParameters["ContactId"];

            // A null LeadIds becomes an empty string and empty segments from doubled or trailing
            // commas are dropped, so a null or empty value yields no ids; any other segment that
            // is not a GUID makes new Guid throw.
            Guid[] leadIds = ((string)context.InputParameters["LeadIds"] ?? "").Split(',').Where(id => !String.IsNullOrEmpty(id)).Select(id => new Guid(id)).ToArray();
            // The first lead, or Guid.Empty when there is none, is recorded as the originating
            // lead.
            Guid leadId = leadIds.FirstOrDefault();

            // Add entities
            if (accountEntity != null)
            {
                if (contactReference != null)
                {
                    // Only an existing contact can be set here, because a new contact is not
                    // created until after the account.
                    accountEntity["primarycontactid"] = contactReference;
                }
                if (leadId != Guid.Empty)
                {
                    accountEntity["originatingleadid"] = new EntityReference("lead", leadId);
                }

                // Storing the new id on the entity lets ToEntityReference below point at the
                // created account.
                accountEntity.Id = service.Create(accountEntity);
            }

            EntityReference accountReferenceToSet = accountEntity?.ToEntityReference() ?? accountReference;
            if (contactEntity != null)
            {
                if (accountReferenceToSet != null)
                {
                    contactEntity["parentcustomerid"] = accountReferenceToSet;
                }
                if (leadId != Guid.Empty)
                {
                    contactEntity["originatingleadid"] = new EntityReference("lead", leadId);
                }
                contactEntity.Id = service.Create(contactEntity);
            }
            else if (contactReference != null && accountReferenceToSet != null)
            {
                // With no new contact, an existing contact is re-parented to the new or given
                // account.
                Entity contactToUpdate = new Entity("contact", contactReference.Id);
                contactToUpdate["parentcustomerid"] = accountReferenceToSet;
                service.Update(contactToUpdate);
            }

            // Associate reciprocal records
            EntityReference contactReferenceToSet = contactEntity?.ToEntityReference() ?? contactReference;
            if (contactEntity != null && accountEntity != null)
            {
                // A new contact did not exist when the account was created, so a second update
                // sets the account's primary contact.
                service.Update(new Entity("account")
                {
                    Id = accountEntity.Id,
                    ["primarycontactid"] = contactReferenceToSet
                });
            }

            // Update leads
            if (accountReferenceToSet == null && contactReferenceToSet == null)
            {
                // Leads are left untouched when there is neither an account nor a contact to link.
                return;
            }
            foreach (Guid currentLeadId in leadIds)
            {
                Entity leadToUpdate = new Entity("lead")
                {
                    Id = currentLeadId
                };

                if (accountReferenceToSet != null)
                {
                    leadToUpdate["parentaccountid"] = accountReferenceToSet;
                }
                if (contactReferenceToSet != null)
                {
                    leadToUpdate["parentcontactid"] = contactReferenceToSet;
                }

                service.Update(leadToUpdate);
            }
        }
    }
}
