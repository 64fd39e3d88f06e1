// Host stand-in (Dynamics 365 can't be had here): the Merge message, which FakeXrmEasy does not execute. As CRM does,
// it writes the update content to the target, moves the subordinate's child records (the entity's one-to-many
// relationships in the scenario's metadata) to the target, and deactivates the subordinate as merged into it.
using System;
using System.Collections.Generic;
using System.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace CrmHost
{
    public class MergeRequestExecutor : IFakeMessageExecutor
    {
        // statecode and statuscode of a merged record: inactive, or for a lead disqualified (cancelled), for a case cancelled (merged)
        static readonly Dictionary<string, (int State, int Status)> MergedStates = new Dictionary<string, (int, int)> { ["lead"] = (2, 7), ["incident"] = (2, 2000) };

        public bool CanExecute(OrganizationRequest request) => request is MergeRequest;

        public Type GetResponsibleRequestType() => typeof(MergeRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var merge = (MergeRequest)request;
            var service = ctx.GetOrganizationService();
            var target = merge.Target;
            var update = new Entity(target.LogicalName, target.Id);
            update.Attributes.AddRange(merge.UpdateContent?.Attributes ?? new AttributeCollection());
            if (update.Attributes.Count > 0)
            {
                service.Update(update);
            }

            var relationships = ctx.CreateMetadataQuery().AsEnumerable().FirstOrDefault(e => e.LogicalName == target.LogicalName)?.OneToManyRelationships;
            foreach (var relationship in relationships ?? Array.Empty<OneToManyRelationshipMetadata>())
            {
                var children = ctx.CreateQuery(relationship.ReferencingEntity).AsEnumerable()
                    .Where(c => c.GetAttributeValue<EntityReference>(relationship.ReferencingAttribute)?.Id == merge.SubordinateId).ToList();
                foreach (var child in children)
                {
                    service.Update(new Entity(child.LogicalName, child.Id) { [relationship.ReferencingAttribute] = target });
                }
            }

            var (stateCode, statusCode) = MergedStates.TryGetValue(target.LogicalName, out var state) ? state : (1, 2);
            service.Update(new Entity(target.LogicalName, merge.SubordinateId)
            {
                ["merged"] = true,
                ["masterid"] = target,
                ["statecode"] = new OptionSetValue(stateCode),
                ["statuscode"] = new OptionSetValue(statusCode)
            });
            return new MergeResponse();
        }
    }
}
