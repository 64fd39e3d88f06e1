/*
 * Resolves the records tied to one potential-duplicate identifier and returns them as a query
 * string for a merge screen. Execute seeds a map of entity logical names to record ids with the
 * base record. It then adds each matching entity type named by real-time configurations for that
 * base type. Next it queries each entity for records whose duplicate-detected field equals the
 * given identifier. CreateUrl turns the map into the FormattedUrl output and allows several entity
 * types only when lead is among them.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class GetPotentialDuplicateUrlAction : IPlugin
    {
        /// <inheritdoc/>
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var service = factory.CreateOrganizationService(context.UserId);
            // Configurations are read with the service created for a null user, which runs as the
            // system user. Duplicate records are read through the calling user's service, so that
            // user's security applies to them.
            var asAdmin = factory.CreateOrganizationService(null);

            var entityType = (string)context.InputParameters["EntityType"];
            var id = (string)context.InputParameters["EntityId"];
            var potentialDuplicateId = (string)context.InputParameters["DuplicateId"];

            var query = new QueryExpression("vellavia_dedupeplusconfiguration") { ColumnSet = new ColumnSet("vellavia_matchingentitytype") };
            query.Criteria = new FilterExpression();
            query.Criteria.AddCondition("vellavia_realtimeenabled", ConditionOperator.Equal, true);
            query.Criteria.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, entityType);

            var duplicatesFound = new Dictionary<string, List<Guid>>();

            // The base entity always gets one entry, Guid.Empty when no id is given, so its list
            // is never empty and it survives the filter in CreateUrl.
            if (string.IsNullOrEmpty(id))
            {
                duplicatesFound.Add(entityType, new List<Guid> { Guid.Empty });
            }
            else
            {
                duplicatesFound.Add(entityType, new List<Guid> { new Guid(id) });
            }

            var configs = asAdmin.RetrieveMultiple(query);

            foreach (var config in configs.Entities)
            {
                // Matching types already in the map, including the base type itself, are skipped
                // so Add does not throw on a duplicate key.
                if (!string.IsNullOrEmpty(config.GetAttributeValue<string>("vellavia_matchingentitytype")) && !duplicatesFound.ContainsKey(config.GetAttributeValue<string>("vellavia_matchingentitytype")))
                {
                    duplicatesFound.Add(config.GetAttributeValue<string>("vellavia_matchingentitytype"), new List<Guid>());
                }
            }

            foreach (var entityConfig in duplicatesFound)
            {

                query = new QueryExpression(entityConfig.Key) { ColumnSet = new ColumnSet("vellavia_duplicatedetectedid") };
                query.Criteria.AddCondition("vellavia_duplicatedetectedid", ConditionOperator.Equal, potentialDuplicateId);

                var resultsCollection = service.RetrieveMultiple(query);

                foreach (var result in resultsCollection.Entities)
                {
                    // Appending to a list value is allowed while enumerating because the
                    // dictionary's keys are not changed.
                    duplicatesFound[entityConfig.Key].Add(result.Id);
                }
            }

            context.OutputParameters["Message"] = string.Empty;
            context.OutputParameters["FormattedUrl"] = CreateUrl(duplicatesFound);
        }

        private string CreateUrl(Dictionary<string, List<Guid>> duplicatesFound)
        {
            // Entity types with no ids are dropped first; the base entity keeps at least its
            // seeded id, so at least one entry remains.
            duplicatesFound = duplicatesFound.Where(d => d.Value.Any()).ToDictionary(t => t.Key, t => t.Value);
            var url = string.Empty;
            if (duplicatesFound.Count == 1)
            {
                var entity = duplicatesFound.First();
                url += $"logicalName={entity.Key}&ids={string.Join(",", entity.Value)}";
            }
            else
            {
                // With two or more types, lead must be one of them and becomes the primary.
                // Example: lead with ids A and B plus contact with C gives
                // logicalName=lead&ids=A,B&secondaryLogicalName=contact&secondaryIds=C.
                if (!duplicatesFound.ContainsKey("lead"))
                {
                    throw new InvalidOperationException("Across entity merging is not supported for your current configuration");
                }

                var leadIds = duplicatesFound["lead"];
                url += $"logicalName=lead&ids={string.Join(",", leadIds)}";

                duplicatesFound.Remove("lead");
                foreach (var configuredEntity in duplicatesFound)
                {
                    url += $"&secondaryLogicalName={configuredEntity.Key}&secondaryIds={string.Join(",", configuredEntity.Value)}";
                }
            }

            return url;
        }
    }
}
