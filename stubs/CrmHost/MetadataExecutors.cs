// Host stand-in (Dynamics 365 can't be had here): RetrieveMetadataChanges and RetrieveFilteredForms, which FakeXrmEasy
// does not execute, answered from the scenario's metadata and its systemform records.
using System;
using System.Collections;
using System.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    /// <summary>The entities whose properties meet the query's criteria (Equals, NotEquals, In, NotIn), with all their properties.</summary>
    public class RetrieveMetadataChangesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveMetadataChangesRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveMetadataChangesRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var criteria = ((RetrieveMetadataChangesRequest)request).Query?.Criteria;
            var entities = ctx.CreateMetadataQuery().AsEnumerable().Where(e => Matches(e, criteria)).ToList();
            var collection = new EntityMetadataCollection();
            collection.AddRange(entities);
            // AttributeQuery and ClientVersionStamp are not read, so the full entities come back
            // on every call, whereas Dynamics 365 filters attributes by the attribute query and,
            // given a stamp, returns only what changed.
            return new RetrieveMetadataChangesResponse { Results = { ["EntityMetadata"] = collection, ["ServerVersionStamp"] = DateTime.UtcNow.Ticks.ToString(), ["DeletedMetadata"] = null } };
        }

        static bool Matches(EntityMetadata entity, MetadataFilterExpression filter)
        {
            if (filter == null)
            {
                return true;
            }
            var results = filter.Conditions.Select(c => Matches(entity, c)).Concat(filter.Filters.Select(f => Matches(entity, f))).ToList();
            return filter.FilterOperator == LogicalOperator.Or ? results.Count == 0 || results.Any(r => r) : results.All(r => r);
        }

        static bool Matches(EntityMetadata entity, MetadataConditionExpression condition)
        {
            var value = typeof(EntityMetadata).GetProperty(condition.PropertyName).GetValue(entity);
            bool In() => ((IEnumerable)condition.Value).Cast<object>().Any(v => Equals(v, value));
            return condition.ConditionOperator switch
            {
                MetadataConditionOperator.Equals => Equals(condition.Value, value),
                MetadataConditionOperator.NotEquals => !Equals(condition.Value, value),
                MetadataConditionOperator.In => In(),
                MetadataConditionOperator.NotIn => !In(),
                _ => throw new NotSupportedException("Metadata condition " + condition.ConditionOperator)
            };
        }
    }

    /// <summary>The forms (systemform records) of an entity of the type asked for.</summary>
    public class RetrieveFilteredFormsExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveFilteredFormsRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveFilteredFormsRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var forms = (RetrieveFilteredFormsRequest)request;
            // SystemUserId is not read, so all matching forms come back, not only those open to
            // that user's roles.
            var references = ctx.CreateQuery("systemform").AsEnumerable()
                .Where(f => f.GetAttributeValue<string>("objecttypecode") == forms.EntityLogicalName && f.GetAttributeValue<OptionSetValue>("type")?.Value == forms.FormType.Value)
                .Select(f => f.ToEntityReference());
            return new RetrieveFilteredFormsResponse { Results = { ["SystemForms"] = new EntityReferenceCollection(references.ToList()) } };
        }
    }
}
