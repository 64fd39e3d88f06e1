// Host stand-in (Dynamics 365 can't be had here): the schema messages FakeXrmEasy does not execute, done on the fake's
// entity metadata so that a later RetrieveEntity or RetrieveAttribute sees the change: CreateAttribute, DeleteAttribute,
// DeleteRelationship (a one-to-many relationship and its lookup), RetrieveAllEntities, and RetrieveDependenciesForDelete
// (the organisation's dependency records that require the component).
using System;
using System.Linq;
using System.ServiceModel;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using FakeXrmEasy.Extensions;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace CrmHost
{
    static class Schema
    {
        public static EntityMetadata Entity(IXrmFakedContext ctx, string logicalName) =>
            ctx.CreateMetadataQuery().Any(e => e.LogicalName == logicalName) ? ctx.GetEntityMetadataByName(logicalName) : throw Fault("No entity " + logicalName);

        public static FaultException<OrganizationServiceFault> Fault(string message) =>
            new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, message);
    }

    /// <summary>The attribute joins its entity; its logical name is the schema name in lower case when none is given.</summary>
    public class CreateAttributeExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is CreateAttributeRequest;

        public Type GetResponsibleRequestType() => typeof(CreateAttributeRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var create = (CreateAttributeRequest)request;
            var entity = Schema.Entity(ctx, create.EntityName);
            var attribute = create.Attribute;
            attribute.LogicalName ??= attribute.SchemaName.ToLowerInvariant();
            // Any attribute type is accepted, lookups included, though Dynamics 365 refuses
            // lookups in CreateAttribute and creates them with CreateOneToMany; the schema name's
            // publisher prefix is not checked either.
            if (entity.Attributes.Any(a => a.LogicalName == attribute.LogicalName))
            {
                throw Schema.Fault("An attribute " + attribute.LogicalName + " already exists on " + entity.LogicalName);
            }
            attribute.MetadataId = Guid.NewGuid();
            attribute.SetSealedPropertyValue("EntityLogicalName", entity.LogicalName);
            attribute.SetSealedPropertyValue("IsValidForRead", true);
            entity.SetAttributeCollection(entity.Attributes.Append(attribute));
            ctx.SetEntityMetadata(entity);
            return new CreateAttributeResponse { Results = { ["AttributeId"] = attribute.MetadataId.Value } };
        }
    }

    public class DeleteAttributeExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is DeleteAttributeRequest;

        public Type GetResponsibleRequestType() => typeof(DeleteAttributeRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var delete = (DeleteAttributeRequest)request;
            var entity = Schema.Entity(ctx, delete.EntityLogicalName);
            // Any attribute is removed, primary ones and those other components depend on
            // included, where Dynamics 365 refuses such deletes.
            if (!entity.Attributes.Any(a => a.LogicalName == delete.LogicalName))
            {
                throw Schema.Fault("No attribute " + delete.LogicalName + " on " + entity.LogicalName);
            }
            entity.SetAttributeCollection(entity.Attributes.Where(a => a.LogicalName != delete.LogicalName));
            ctx.SetEntityMetadata(entity);
            return new DeleteAttributeResponse();
        }
    }

    /// <summary>The one-to-many relationship of that schema name leaves both its entities, and its lookup goes with it.</summary>
    public class DeleteRelationshipExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is DeleteRelationshipRequest;

        public Type GetResponsibleRequestType() => typeof(DeleteRelationshipRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var name = ((DeleteRelationshipRequest)request).Name;
            // Only the one-to-many and many-to-one lists are searched, so a many-to-many name
            // faults here, though Dynamics 365 deletes those as well.
            var relationship = ctx.CreateMetadataQuery().SelectMany(e => e.OneToManyRelationships.Concat(e.ManyToOneRelationships)).FirstOrDefault(r => r.SchemaName == name)
                ?? throw Schema.Fault("No relationship " + name);
            foreach (var logicalName in new[] { relationship.ReferencedEntity, relationship.ReferencingEntity }.Distinct())
            {
                var entity = Schema.Entity(ctx, logicalName);
                entity.SetSealedPropertyValue("OneToManyRelationships", entity.OneToManyRelationships.Where(r => r.SchemaName != name).ToArray());
                entity.SetSealedPropertyValue("ManyToOneRelationships", entity.ManyToOneRelationships.Where(r => r.SchemaName != name).ToArray());
                if (logicalName == relationship.ReferencingEntity)
                {
                    entity.SetAttributeCollection(entity.Attributes.Where(a => a.LogicalName != relationship.ReferencingAttribute));
                }
                ctx.SetEntityMetadata(entity);
            }
            return new DeleteRelationshipResponse();
        }
    }

    /// <summary>Every entity, with all its properties.</summary>
    public class RetrieveAllEntitiesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveAllEntitiesRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveAllEntitiesRequest);

        /// <summary>
        /// EntityFilters is not read; Dynamics 365 returns only the parts that flag asks for.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx) =>
            new RetrieveAllEntitiesResponse { Results = { ["EntityMetadata"] = ctx.CreateMetadataQuery().ToArray() } };
    }

    /// <summary>The dependency records whose required component is the one to delete.</summary>
    public class RetrieveDependenciesForDeleteExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveDependenciesForDeleteRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveDependenciesForDeleteRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var component = (RetrieveDependenciesForDeleteRequest)request;
            var dependencies = ctx.CreateQuery("dependency").AsEnumerable()
                .Where(d => d.GetAttributeValue<Guid>("requiredcomponentobjectid") == component.ObjectId
                    && d.GetAttributeValue<OptionSetValue>("requiredcomponenttype")?.Value == component.ComponentType);
            return new RetrieveDependenciesForDeleteResponse { Results = { ["EntityCollection"] = new EntityCollection(dependencies.ToList()) { EntityName = "dependency" } } };
        }
    }
}
