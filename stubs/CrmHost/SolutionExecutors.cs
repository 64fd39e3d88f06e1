// Host stand-in (Dynamics 365 can't be had here): AddSolutionComponent, which FakeXrmEasy does not execute: the
// component goes into the solution of that unique name as a solutioncomponent record, once.
using System;
using System.Linq;
using System.ServiceModel;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public class AddSolutionComponentExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is AddSolutionComponentRequest;

        public Type GetResponsibleRequestType() => typeof(AddSolutionComponentRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var add = (AddSolutionComponentRequest)request;
            var solution = ctx.CreateQuery("solution").AsEnumerable().FirstOrDefault(s => s.GetAttributeValue<string>("uniquename") == add.SolutionUniqueName)
                ?? throw new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = "No solution " + add.SolutionUniqueName }, "No solution " + add.SolutionUniqueName);
            var component = ctx.CreateQuery("solutioncomponent").AsEnumerable()
                .FirstOrDefault(c => c.GetAttributeValue<EntityReference>("solutionid")?.Id == solution.Id && c.GetAttributeValue<Guid>("objectid") == add.ComponentId);
            var id = component?.Id ?? ctx.GetOrganizationService().Create(new Entity("solutioncomponent")
            {
                ["solutionid"] = solution.ToEntityReference(),
                ["componenttype"] = new OptionSetValue(add.ComponentType),
                ["objectid"] = add.ComponentId,
                ["rootcomponentbehavior"] = new OptionSetValue(add.DoNotIncludeSubcomponents ? 1 : 0) // 0 with its subcomponents, 1 without
            });
            return new AddSolutionComponentResponse { Results = { ["id"] = id } };
        }
    }
}
