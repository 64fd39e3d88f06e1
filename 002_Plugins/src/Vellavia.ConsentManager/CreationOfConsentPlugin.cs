/*
 * Reacts to the creation of a consent record that names a contact or lead and either a single
 * consentable or a consent statement. It works out the consentables in scope, which is either the
 * one given or all of those linked to the statement through the many-to-many table. For each one
 * it keeps, replaces or adds the person's opt-in/out record to match the consent direction.
 * ConsentUtilities then recomputes the person's do-not flags. The license is checked before any
 * data is read or written for the consent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
    public class CreationOfConsentPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext) serviceProvider.GetService(typeof (IPluginExecutionContext));
            var organisationServiceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof (IOrganizationServiceFactory));
            IOrganizationService organisationService = organisationServiceFactory.CreateOrganizationService(null);
            var tracer = (ITracingService) serviceProvider.GetService(typeof (ITracingService));
            try
            {
                // Any other message leaves the plugin without doing anything.
                if (context.MessageName != "Create")
                {
                    return;
                }
                Entity target = (Entity) context.InputParameters["Target"];

                // A record with neither a statement nor a consentable has no scope and is ignored.
                // A record with no person lookup is ignored the same way.
                if (!target.Contains("vellavia_consentstatement") && !target.Contains("vellavia_relatedconsentableid"))
                {
                    return;
                }
                if (!target.Contains("vellavia_consentedcontact") && !target.Contains("vellavia_consentedlead"))
                {
                    return;
                }

                // Traces every attribute of the target. References are shown as logical name and
                // id, option sets as their number, and nulls as (null).
                foreach (var attribute in target.Attributes)
                {
                    string value = attribute.Value?.ToString();
                    if (attribute.Value == null)
                    {
                        value = "(null)";
                    }
                    else if (attribute.Value is EntityReference reference)
                    {
                        value = reference.LogicalName + " - " + reference.Id;
                    }
                    else if (attribute.Value is OptionSetValue optionSet)
                    {
                        value = optionSet.Value.ToString();
                    }
                    tracer.Trace("{0} = {1}", attribute.Key, value);
                }

                // When both lookups are set, the contact is used.
                EntityReference person = target.GetAttributeValue<EntityReference>("vellavia_consentedcontact");
                if (person == null)
                {
                    person = target.GetAttributeValue<EntityReference>("vellavia_consentedlead");
                }

                // This catches a lookup that is present but null, which the earlier Contains
                // checks let through.
                if (person == null)
                {
                    throw new InvalidPluginExecutionException("Either the Lead or Contact that is consenting must be supplied");
                }

                // Throws when there is no license or the license has expired, so nothing below
                // runs on an unlicensed organisation.
                LicenseVerifier.VerifyLicense(organisationService);

                var consentableIds = new List<EntityReference>();
                // A directly named consentable takes precedence over the statement.
                if (target.GetAttributeValue<EntityReference>("vellavia_relatedconsentableid") != null)
                {
                    consentableIds.Add(target.GetAttributeValue<EntityReference>("vellavia_relatedconsentableid"));
                }
                else
                {
                    // Load consentables that are related to the consent statement
                    var query = new QueryExpression("vellavia_consentable");
                    query.ColumnSet = new ColumnSet("vellavia_name");
                    query.LinkEntities.Add(new LinkEntity
                    {
                        LinkFromEntityName = "vellavia_consentable",
                        LinkFromAttributeName = "vellavia_consentableid",
                        LinkToEntityName = "vellavia_consentable_vellavia_consentstatement",
                        LinkToAttributeName = "vellavia_consentableid",
                        LinkCriteria = new FilterExpression
                        {
                            FilterOperator = LogicalOperator.And,
                            Conditions =
                            {
                                new ConditionExpression("vellavia_consentstatementid", ConditionOperator.Equal,
                                    target.GetAttributeValue<EntityReference>("vellavia_consentstatement").Id)
                            }
                        }
                    });

                    EntityCollection results = organisationService.RetrieveMultiple(query);
                    // A statement with no linked consentables returns before
                    // RecalculatePermissions, so the person's flags are left as they were.
                    if (!results.Entities.Any())
                    {
                        // no registered consentables
                        return;
                    }
                    consentableIds = results.Entities.Select(c => c.ToEntityReference()).ToList();
                }


                // This list is loaded once, before the loop. Records deleted or created inside the
                // loop are not reflected in it.
                List<Entity> preExistingConsentables = ConsentUtilities.LoadExistingConsentablesForPerson(organisationService, person);

                // The stored field is inverted. For example, vellavia_consentdirection false or
                // unset gives opt-in true, and true gives opt-in false.
                bool consentDirection = !target.GetAttributeValue<bool>("vellavia_consentdirection");

                foreach (EntityReference newConsentable in consentableIds)
                {
                    // Delete duplicate records, if there are any. This could happen if
                    // someone publishes the Opt In/Out plugin a second time.
                    List<Entity> entitiesMatchingConsentable = preExistingConsentables.Where(c => c.Id == newConsentable.Id).ToList();
                    // The first matching row is kept. Every other row is deleted by its aliased
                    // opt-in/out id.
                    if (entitiesMatchingConsentable.Count > 1)
                    {
                        foreach (Guid guid in entitiesMatchingConsentable.Skip(1).Select(consentable => (Guid)consentable.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optinoutid").Value))
                        {
                            organisationService.Delete("vellavia_optinout", guid);
                        }
                    }

                    var existingConsent = entitiesMatchingConsentable.FirstOrDefault();
                    if (existingConsent != null)
                    {
                        bool previousValue = (bool) existingConsent.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value;
                        // When the existing record already points the same way, nothing changes
                        // and no new record is created for this consentable.
                        if (previousValue == consentDirection)
                        {
                            continue;
                        }
                        // The opposite direction replaces the record instead of updating it. The
                        // old record is deleted here and a new one is created below.
                        organisationService.Delete("vellavia_optinout", (Guid) existingConsent.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optinoutid").Value);
                    }

                    // The name joins the person and consentable ids. The lookup column follows the
                    // person's logical name, for example vellavia_leadid. vellavia_consentid
                    // points back to the consent being created.
                    Entity newRecord = new Entity("vellavia_optinout")
                    {
                        ["vellavia_name"] = (person.Id + " - " + newConsentable.Id),
                        ["vellavia_" + person.LogicalName + "id"] = person,
                        ["vellavia_consentableid"] = newConsentable,
                        ["vellavia_optin"] = consentDirection,
                        ["vellavia_consentid"] = target.ToEntityReference()
                    };
                    organisationService.Create(newRecord);

                    // clear up dupes that were caused by publishing the plugin twice
                    var query = new QueryExpression("vellavia_optinout");
                    query.Criteria.AddCondition("vellavia_" + person.LogicalName + "id", ConditionOperator.Equal, person.Id);
                    query.AddLink("vellavia_consentable", "vellavia_consentableid", "vellavia_consentableid")
                        .LinkCriteria.AddCondition("vellavia_consentableid", ConditionOperator.Under, newConsentable.Id);
                    var existingRecords = organisationService.RetrieveMultiple(query);
                    foreach (var record in existingRecords.Entities)
                    {
                        organisationService.Delete(record.LogicalName, record.Id);
                    }
                }

                // This runs whenever the loop finishes, even if every consentable was skipped.
                ConsentUtilities.RecalculatePermissions(organisationService, person);
            }
            catch (InvalidPluginExecutionException)
            {
                // Exceptions the plugin raised itself pass through unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped in InvalidPluginExecutionException, so the platform
                // shows its message to the user.
                throw new InvalidPluginExecutionException(ex.Message, ex);
            }
        }
    }
}
