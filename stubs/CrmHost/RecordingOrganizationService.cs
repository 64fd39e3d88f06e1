// Host stand-in (Dynamics 365 can't be had here): the organisation service handed to a plug-in; it passes each
// call to FakeXrmEasy's service and keeps the records the plug-in created, updated or deleted.
using System;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    public class RecordingOrganizationService : IOrganizationService
    {
        readonly IOrganizationService inner;

        public List<Entity> Created { get; } = new List<Entity>();
        public List<Entity> Updated { get; } = new List<Entity>();
        public List<EntityReference> Deleted { get; } = new List<EntityReference>();

        /// <summary>Answers the custom actions that a plug-in handles; null for any other request.</summary>
        public Func<OrganizationRequest, OrganizationResponse> CustomActions { get; set; }

        /// <summary>Runs the steps registered for a request: called before it with no response, and after it with its response.</summary>
        public Action<OrganizationRequest, OrganizationResponse> Steps { get; set; }

        public RecordingOrganizationService(IOrganizationService inner)
        {
            this.inner = inner;
        }

        public Guid Create(Entity entity) => ((CreateResponse)Execute(new CreateRequest { Target = entity })).id;

        public void Update(Entity entity) => Execute(new UpdateRequest { Target = entity });

        public void Delete(string entityName, Guid id) => Execute(new DeleteRequest { Target = new EntityReference(entityName, id) });

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => inner.Retrieve(entityName, id, columnSet);

        public EntityCollection RetrieveMultiple(QueryBase query) => inner.RetrieveMultiple(query is QueryByAttribute byAttribute ? ToQueryExpression(byAttribute) : query);

        // CRM reads a null value of a QueryByAttribute as "is null"; FakeXrmEasy can't compare with null.
        static QueryExpression ToQueryExpression(QueryByAttribute query)
        {
            var expression = new QueryExpression(query.EntityName) { ColumnSet = query.ColumnSet, TopCount = query.TopCount, PageInfo = query.PageInfo };
            expression.Orders.AddRange(query.Orders);
            for (int i = 0; i < query.Attributes.Count; i++)
            {
                expression.Criteria.Conditions.Add(query.Values[i] == null
                    ? new ConditionExpression(query.Attributes[i], ConditionOperator.Null)
                    : new ConditionExpression(query.Attributes[i], ConditionOperator.Equal, query.Values[i]));
            }
            return expression;
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) =>
            inner.Associate(entityName, entityId, relationship, relatedEntities);

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) =>
            inner.Disassociate(entityName, entityId, relationship, relatedEntities);

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            Steps?.Invoke(request, null);
            var response = CustomActions?.Invoke(request) ?? inner.Execute(request);
            Steps?.Invoke(request, response);
            switch (request.RequestName)
            {
                case "Create":
                    var created = new Entity(((Entity)request["Target"]).LogicalName, (Guid)response["id"]);
                    created.Attributes.AddRange(((Entity)request["Target"]).Attributes);
                    Created.Add(created);
                    break;
                case "Update":
                    Updated.Add((Entity)request["Target"]);
                    break;
                case "Delete":
                    Deleted.Add((EntityReference)request["Target"]);
                    break;
                case "FetchXmlToQueryExpression":
                    ((QueryExpression)response["Query"]).Criteria ??= new FilterExpression(); // as CRM's converter leaves it
                    break;
            }
            return response;
        }
    }
}
