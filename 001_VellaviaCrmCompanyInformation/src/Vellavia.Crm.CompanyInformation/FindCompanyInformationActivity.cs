/*
 * Workflow step that returns the company record matching a company number and country, and creates
 * one holding just those two values when none exists. Either way the output argument receives a
 * reference to the record.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Workflow;
using System.Activities;
using System.Linq;

namespace Vellavia.Crm.CompanyInformation
{
    public sealed class FindCompanyInformationActivity : CodeActivity
    {
        [Input("Company Number")]
        public InArgument<string> CompanyNumber { get; set; }

        [Input("Country")]
        [AttributeTarget("vellavia_company", "vellavia_country")]
        public InArgument<OptionSetValue> Country { get; set; }

        [Output("Company Information Record")]
        [ReferenceTarget("vellavia_company")]
        public OutArgument<EntityReference> CompanyInformation { get; set; }

        protected override void Execute(CodeActivityContext executionContext)
        {
            var context = executionContext.GetExtension<IWorkflowContext>();
            var factory = executionContext.GetExtension<IOrganizationServiceFactory>();
            var org = factory.CreateOrganizationService(context.UserId);

            var query = new QueryByAttribute("vellavia_company");
            query.ColumnSet = new ColumnSet("vellavia_companyid");
            query.AddAttributeValue("vellavia_companynumber", CompanyNumber.Get(executionContext));
            // The query compares the option set's integer value; an empty Country input throws
            // NullReferenceException here.
            query.AddAttributeValue("vellavia_country", Country.Get(executionContext).Value);

            var companies = org.RetrieveMultiple(query);
            // When several records match, the first returned is used; the query sets no order, so
            // which one is not fixed.
            if (companies.Entities.Count > 0)
            {
                // Already existing
                CompanyInformation.Set(executionContext, companies.Entities.First().ToEntityReference());
                return;
            }

            // Create a new record
            var createCompany = new Entity("vellavia_company");
            createCompany["vellavia_companynumber"] = CompanyNumber.Get(executionContext);
            // The record is created with the OptionSetValue object itself, while the query above
            // used its integer value.
            createCompany["vellavia_country"] = Country.Get(executionContext);

            // The Id from Create is assigned so ToEntityReference points at the new record.
            createCompany.Id = org.Create(createCompany);
            CompanyInformation.Set(executionContext, createCompany.ToEntityReference());
        }
    }
}
