/*
 * On Update of a record whose Target carries a vellavia_companyid lookup, fetches the linked
 * company, makes sure its cached XML full details exist, loads the configuration values and passes
 * everything to GetCompanyInformationPlugin.CopyToParentRecord with the updated record as the
 * destination. It runs only when the lookup is part of the update itself, and any exception is
 * traced and rethrown.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Xml;
using Vellavia.Crm.CompanyInformation.Helpers;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.Crm.CompanyInformation
{
    public class CopyNewCompanyInformationPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            // Extract the tracing service for use in debugging sandboxed plug-ins.
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Calls run as the user who triggered the update.
            var org = factory.CreateOrganizationService(context.UserId);

            try
            {
                if (context.MessageName == "Update")
                {
                    if (context.InputParameters.Contains("Target") &&
                        context.InputParameters["Target"] is Entity)
                    {
                        var entity = (Entity)context.InputParameters["Target"];
                        var company = entity.GetAttributeValue<EntityReference>("vellavia_companyid");

                        // Clearing the lookup gives null here, and nothing is copied.
                        if (company != null)
                        {
                            var companyRecord = org.Retrieve("vellavia_company", company.Id, new ColumnSet(DataHelpers.CompanyFields));

                            CopyFromCompanyRecord(org, entity, companyRecord);                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tracingService.Trace(ex.ToString());

                // Rethrown unchanged after tracing, so the original exception and stack trace
                // reach the caller.
                throw;
            }
        }

        void CopyFromCompanyRecord(IOrganizationService org, Entity target, Entity company)
        {
            var fullDetails = company.GetAttributeValue<string>("vellavia_fulldetails");
            // When the company has no cached details, the refresh flag is set and the company is
            // read again. If the field is still empty after that, LoadXml below throws.
            if (string.IsNullOrEmpty(fullDetails))
            {
                // Company record missing full details, cache it again
                var update = new Entity(company.LogicalName) { Id = company.Id };
                update["vellavia_refreshnow"] = true;
                org.Update(update);

                company = org.Retrieve(company.LogicalName, company.Id, new ColumnSet(DataHelpers.CompanyFields));
                fullDetails = company.GetAttributeValue<string>("vellavia_fulldetails");
            }

            var doc = new XmlDocument();
            doc.LoadXml(fullDetails);

            var query = new QueryExpression("vellavia_companyinformationconfiguration")
            {
                ColumnSet = new ColumnSet("vellavia_name", "vellavia_value"),
            };
            // Rows without a value are excluded, so the dictionary holds only set values.
            // ToDictionary throws if two rows share a name.
            query.Criteria.AddCondition("vellavia_value", ConditionOperator.NotNull);
            var settings = org.RetrieveMultiple(query).Entities.ToDictionary(e => e.GetAttributeValue<string>("vellavia_name"), e => e.GetAttributeValue<string>("vellavia_value"));

            // The update's Target entity is passed as the record to copy into.
            GetCompanyInformationPlugin.CopyToParentRecord(org, company, doc, settings, target);
        }
    }
}
