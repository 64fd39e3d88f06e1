/*
 * When a record is retrieved and its company lookup is empty but requested, fills that lookup on
 * the record being returned. The country comes from a company linked to the record's director, or
 * from a fixed fallback. A company is then matched by number and country, or created. The link is
 * written to the stored record with an update and also set on the returned entity. Any error is
 * traced and rethrown as an InvalidPluginExecutionException.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;

namespace Vellavia.Crm.CompanyInformation
{
    public class GetCompanyFromDirectorshipPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            ITracingService tracing = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Queries and writes run as the user who made the request.
            IOrganizationService service = factory.CreateOrganizationService(context.UserId);
            try
            {
                // The entity is read from the output parameters, so this only acts once the
                // platform has already retrieved the record.
                if (context.MessageName == "Retrieve" && context.OutputParameters.Contains("BusinessEntity") && context.OutputParameters["BusinessEntity"] is Entity)
                {
                    Entity directorship = (Entity)context.OutputParameters["BusinessEntity"];
                    // A missing or null ColumnSet is treated the same as a request for all
                    // columns.
                    ColumnSet requestedColumns = context.InputParameters.Contains("ColumnSet") ? context.InputParameters["ColumnSet"] as ColumnSet : null;

                    // Records that already have a company, and retrieves that did not ask for the
                    // lookup, return unchanged with no extra queries.
                    if (directorship.GetAttributeValue<EntityReference>("vellavia_companyid") == null && (requestedColumns == null || requestedColumns.AllColumns || requestedColumns.Columns.Contains("vellavia_companyid")))
                    {
                        //Get Country for new company.
                        QueryExpression queryCountry = new QueryExpression("vellavia_company");
                        queryCountry.ColumnSet.AddColumn("vellavia_country");
                        // Joins companies to director records on the company id. Only director
                        // records whose vellavia_directorid equals the directorship's director are
                        // kept. The country of the first matching company is used.
                        queryCountry.AddLink("vellavia_director", "vellavia_companyid", "vellavia_companyid").LinkCriteria.AddCondition("vellavia_directorid", ConditionOperator.Equal, directorship.GetAttributeValue<EntityReference>("vellavia_directorid").Id);
                        OptionSetValue country = service.RetrieveMultiple(queryCountry).Entities.Select(e => e.GetAttributeValue<OptionSetValue>("vellavia_country")).FirstOrDefault();
                        if (country == null)
                        {
                            // Fallback value used when no linked company was found or its country
                            // was empty.
                            country = new OptionSetValue(181820000);
                        }
                        //Create company or get existing match.
                        var companyQuery = new QueryByAttribute("vellavia_company");
                        companyQuery.AddAttributeValue("vellavia_companynumber", directorship.GetAttributeValue<string>("vellavia_companynumber"));
                        // The option set is matched by its integer value.
                        companyQuery.AddAttributeValue("vellavia_country", country.Value); ;
                        Entity company = service.RetrieveMultiple(companyQuery).Entities.FirstOrDefault();
                        if (company == null)
                        {
                            company = new Entity("vellavia_company");
                            company["vellavia_companynumber"] = directorship.GetAttributeValue<string>("vellavia_companynumber");
                            company["vellavia_country"] = country;
                            try
                            {
                                // If the create fails, company is set to null. The block below is
                                // then skipped, and the retrieve returns with the lookup still
                                // empty rather than failing.
                                company.Id = service.Create(company);
                            }
                            catch (Exception)
                            {
                                company = null;
                            }
                        }
                        //Add company to directorship.
                        if (company != null)
                        {
                            // Changing the output entity is what makes the new link show up in the
                            // result of this same retrieve.
                            directorship["vellavia_companyid"] = company.ToEntityReference();
                            //Update the directorship. Would rather do this in Pre event, but cannot as Output Parameter holds the directorship.
                            Entity updateDirectorship = new Entity("vellavia_directorship");
                            // The update entity carries only the id and the lookup, so no other
                            // columns are written.
                            updateDirectorship.Id = directorship.Id;
                            updateDirectorship["vellavia_companyid"] = company.ToEntityReference();
                            service.Update(updateDirectorship);
                            //Set the company name on the RE as its usually what is used to display rather than the GUID.
                            ((EntityReference)directorship["vellavia_companyid"]).Name = directorship.GetAttributeValue<string>("vellavia_companyname");
                        }
                    }
                }
            }
            catch (InvalidPluginExecutionException ex)
            {
                tracing.Trace(ex.ToString());
                // Rethrowing keeps the original message and stack.
                throw;
            }
            catch (Exception ex)
            {
                tracing.Trace(ex.ToString());
                // Other exceptions are wrapped with a Failed status, so the platform reports them
                // as a plug-in failure.
                throw new InvalidPluginExecutionException(OperationStatus.Failed, ex.ToString());
            }
        }
    }
}
