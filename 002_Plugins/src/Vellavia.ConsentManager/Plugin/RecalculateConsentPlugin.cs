/*
 * Carries consent data across when a lead is qualified or two leads or contacts are merged. For
 * QualifyLead it resolves a contact in order: the created contact, then the opportunity customer,
 * then the lead's parent contact. It gives that contact the lead's unassigned consents, then
 * merges opt-ins from lead to contact. For Merge it merges opt-ins from the subordinate record
 * into the target. Non-plugin exceptions are rethrown as plugin exceptions.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
  public class RecalculateConsentPlugin : IPlugin
  {
    public void Execute(IServiceProvider serviceProvider)
    {
      var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

      var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
      var systemOrg = factory.CreateOrganizationService(null);

      var trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
      try {
        if (context.MessageName == "QualifyLead") {
          // Qualify Lead
          var qualifyLead = new QualifyLeadRequest() { Parameters = context.InputParameters };
          // The response wraps the output parameters so that the records the qualification created
          // can be read.
          var response = new QualifyLeadResponse() { Results = context.OutputParameters };

          trace.Trace("QualifyLead called for LeadId {0}", qualifyLead.LeadId?.Id);

          var qualifiedLead = qualifyLead.LeadId;
          if (qualifiedLead is null) {
            return;
          }

          EntityReference qualifiedContact;
          if (qualifyLead.CreateContact) {
            qualifiedContact = response.CreatedEntities.FirstOrDefault(c => c.LogicalName == "contact");
            trace.Trace("CreateContact true, identified contact ID {0}", qualifiedContact?.Id);
          } else {
            qualifiedContact = qualifyLead.OpportunityCustomerId;
            trace.Trace("CreateContact false, using opportunity customer {0} ID {1}", qualifiedContact?.LogicalName, qualifiedContact?.Id);
          }

          // The opportunity customer may be an account, so anything that isn't a contact falls
          // back to parentcontactid.
          if (qualifiedContact is null || qualifiedContact.LogicalName != "contact") {
            // Maybe we are qualifying an Opportunity, but not selecting a contact
            // So check the lead parent contact
            qualifiedContact = systemOrg.Retrieve("lead", qualifiedLead.Id, new ColumnSet("parentcontactid"))
              .GetAttributeValue<EntityReference>("parentcontactid");
            trace.Trace("No contact found, using lead.parentcontactid {0}", qualifiedContact?.Id);
          }

          // Without a contact there is nothing to carry consents or opt-ins to.
          if (qualifiedContact is null || qualifiedContact.LogicalName != "contact") {
            return;
          }

          AddLeadConsentsToContact(systemOrg, qualifiedLead, qualifiedContact);

          // Merge Opt Ins
          MergeOptIns(systemOrg, qualifiedLead, qualifiedContact);
        } else if (context.MessageName == "Merge") {
          var merge = new MergeRequest() { Parameters = context.InputParameters };

          // Only lead and contact merges are handled; the subordinate is the source and the
          // surviving target receives the opt-ins.
          if (merge.Target.LogicalName == "lead" || merge.Target.LogicalName == "contact") {
            // Merge Opt Ins
            MergeOptIns(systemOrg, new EntityReference(merge.Target.LogicalName, merge.SubordinateId), merge.Target);
          }
        }
      } catch (InvalidPluginExecutionException) {
        throw;
      } catch (Exception ex) {
        // The stack trace becomes the exception message, with the original kept as the inner
        // exception.
        throw new InvalidPluginExecutionException(ex.StackTrace, ex);
      }
    }

    private void AddLeadConsentsToContact(IOrganizationService systemOrg, EntityReference originatingLead, EntityReference qualifiedContact)
    {
      var consentQry = new QueryExpression("vellavia_consent");
      consentQry.Criteria.AddCondition("vellavia_consentedlead", ConditionOperator.Equal, originatingLead.Id);
      // Consents that already name a contact are left as they are; each match is updated in its
      // own request.
      consentQry.Criteria.AddCondition("vellavia_consentedcontact", ConditionOperator.Null);

      foreach (var consent in systemOrg.RetrieveMultiple(consentQry).Entities) {
        consent["vellavia_consentedcontact"] = qualifiedContact;
        systemOrg.Update(consent);
      }
    }

    private void MergeOptIns(IOrganizationService systemOrg, EntityReference mergeFrom, EntityReference mergeTo)
    {
      var existingFromConsentables = ConsentUtilities.LoadExistingConsentablesForPerson(systemOrg, mergeFrom);
      var existingToConsentables = ConsentUtilities.LoadExistingConsentablesForPerson(systemOrg, mergeTo);

      // A source consentable is copied when the target lacks it, or when their opt-in values
      // differ and the source's opt-in record is newer. For example, a source opt-in created on
      // day 2 beats a target opt-out created on day 1.
      var missingConsentables = existingFromConsentables
        .Where(leadConsentable => {
          // SingleOrDefault throws if the same consentable id appears twice in the target list.
          var contactConsentable = existingToConsentables.SingleOrDefault(c => c.Id == leadConsentable.Id);

          if (contactConsentable is null) {
            return true;
          }

          var leadOptIn = (bool)leadConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value;
          var contactOptIn = (bool)contactConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value;

          if (leadOptIn == contactOptIn) {
            return false;
          }

          var leadOptInCreatedOn = (DateTime)leadConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.createdon").Value;
          var contactOptInCreatedOn = (DateTime)contactConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.createdon").Value;

          // Equal creation times keep the target's value.
          return leadOptInCreatedOn > contactOptInCreatedOn;
        })
        .ToList();

      // Mirrors the test above, so exactly the target rows that lose a conflict are deleted before
      // their replacements are created.
      var existingToDelete = existingToConsentables
        .Where(contactConsentable => {
          var leadConsentable = existingFromConsentables.SingleOrDefault(c => c.Id == contactConsentable.Id);

          if (leadConsentable is null) {
            return false;
          }

          var leadOptIn = (bool)leadConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value;
          var contactOptIn = (bool)contactConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value;

          if (leadOptIn == contactOptIn) {
            return false;
          }

          var leadOptInCreatedOn = (DateTime)leadConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.createdon").Value;
          var contactOptInCreatedOn = (DateTime)contactConsentable.GetAttributeValue<AliasedValue>("vellavia_optinout.createdon").Value;

          return leadOptInCreatedOn > contactOptInCreatedOn;
        })
        .ToList();

      foreach (var optInOut in existingToDelete)
      {
        // The opt-in/out id comes from the aliased joined column, not from the consentable's own
        // id.
        var optInOutId = (Guid)optInOut.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optinoutid").Value;
        systemOrg.Delete("vellavia_optinout", optInOutId);
      }

      foreach (var missing in missingConsentables) {
        // The lookup column name is built from the target type, giving vellavia_leadid or
        // vellavia_contactid.
        var optInOut = new Entity("vellavia_optinout") {
          ["vellavia_name"] = $"{mergeTo.Id.ToString()} - {missing.Id.ToString()}",
          ["vellavia_" + mergeTo.LogicalName + "id"] = mergeTo,
          ["vellavia_consentableid"] = missing.ToEntityReference(),
          ["vellavia_optin"] = missing.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value,
          ["vellavia_consentid"] = missing.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_consentid").Value
        };

        systemOrg.Create(optInOut);
      }

      // After having resolved all conflicts, recalculate permissions now to avoid duplicate plugin executions
      ConsentUtilities.RecalculatePermissions(systemOrg, mergeTo);
    }
  }
}
