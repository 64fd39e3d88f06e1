/*
 * Lists the personal and system views that a batch duplicate-detection job can use with a given
 * rule, running as the user passed in UserId. The rule must match records of the same type, or
 * leads to accounts or contacts; any other pair throws, with a message built from localized plural
 * entity names. Both kinds of view are returned as savedquery records, views with the same name
 * are reduced to one, and each is tagged in returnedtypecode as base, matching or both.
 */
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class GetAvailableViewsAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            EntityReference rule = (EntityReference)context.InputParameters["DedupeRuleset"];
            EntityReference user = (EntityReference)context.InputParameters["UserId"];

            IOrganizationService service = factory.CreateOrganizationService(user.Id);
            MetadataCache metadataCache = new MetadataCache(service);

            var ruleConfig = service.Retrieve(rule.LogicalName, rule.Id, new ColumnSet("vellavia_baseentitytype", "vellavia_matchingentitytype"));
            var baseEntity = ruleConfig.GetAttributeValue<string>("vellavia_baseentitytype");
            var matchingEntity = ruleConfig.GetAttributeValue<string>("vellavia_matchingentitytype");
            if (baseEntity != matchingEntity && !(baseEntity == "lead" && matchingEntity == "account") && !(baseEntity == "lead" && matchingEntity == "contact"))
            {
                string baseEntityName = metadataCache.GetEntityMetadata(baseEntity).DisplayCollectionName.UserLocalizedLabel.Label;
                string matchingEntityName = metadataCache.GetEntityMetadata(matchingEntity).DisplayCollectionName.UserLocalizedLabel.Label;
                string leadName = metadataCache.GetEntityMetadata("lead").DisplayCollectionName.UserLocalizedLabel.Label;
                string accountName = metadataCache.GetEntityMetadata("account").DisplayCollectionName.UserLocalizedLabel.Label;
                string contactName = metadataCache.GetEntityMetadata("contact").DisplayCollectionName.UserLocalizedLabel.Label;
                throw new InvalidPluginExecutionException(
                    "Only rules for the same entity type" +
                ", or from " + leadName + " to " + accountName +
                " or " + contactName + ", can be selected for batch jobs" +
                ". This rule matches from " + baseEntityName + " to " + matchingEntityName);
            }

            QueryExpression viewQuery = new QueryExpression("userquery");
            // The In condition takes both types; when they are equal, the repeated value matches
            // the same views.
            viewQuery.Criteria.AddCondition("returnedtypecode", ConditionOperator.In, baseEntity, matchingEntity);
            viewQuery.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
            viewQuery.ColumnSet = new ColumnSet("name", "description", "returnedtypecode");
            var userViews = service.RetrieveAll(viewQuery).ToList();
            // Relabelling user views as savedquery gives the collection a single entity type, and
            // isuserdefined marks the views that were personal.
            userViews.ForEach(v => { v.LogicalName = "savedquery"; v["isuserdefined"] = true; });
            // The same query is reused, with its criteria and columns unchanged, to fetch system
            // views.
            viewQuery.EntityName = "savedquery";
            var systemViews = service.RetrieveAll(viewQuery).ToList();

            // User views come first, so when a personal view and a system view share a name, the
            // personal one is kept; the remaining views are then sorted by name.
            var results = new EntityCollection(
                userViews
                    .Concat(systemViews)
                    .GroupBy(v => v.GetAttributeValue<string>("name"))
                    .Select(g => g.First()).OrderBy(v => v.GetAttributeValue<string>("name"))
                    .ToList());
            foreach (var s in results.Entities)
            {
                if (!s.Contains("description"))
                {
                    // Every result carries a description attribute, even if it is empty.
                    s["description"] = "";
                }
                // For a same-type rule every view is "both"; for a lead-to-account rule, a view
                // returning accounts becomes "matching" and one returning leads becomes "base".
                if (baseEntity == matchingEntity)
                {
                    s["returnedtypecode"] = "both";
                }
                else if (s.GetAttributeValue<string>("returnedtypecode") == baseEntity)
                {
                    s["returnedtypecode"] = "base";
                }
                else
                {
                    s["returnedtypecode"] = "matching";
                }
            }
            results.EntityName = "savedquery";

            context.OutputParameters["Results"] = results;
        }
    }
}
