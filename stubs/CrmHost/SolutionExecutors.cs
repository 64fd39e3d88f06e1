// Host stand-in (Dynamics 365 can't be had here): AddSolutionComponent, ExportSolution, ImportSolution and ExecuteAsync,
// which FakeXrmEasy does not execute. A component goes into the solution of that unique name as a solutioncomponent
// record, once. An entity's ribbon customization (its RibbonDiffXml) is a ribboncustomization record; the export is a
// zip of solution.xml (the manifest and root components) and customizations.xml (each entity of the solution, with its
// ribbon), and an import of such a zip adds its root components to the solution and keeps the ribbon of each entity.
// An asynchronous request runs at once and leaves a completed asyncoperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;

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
            // AddRequiredComponents is not read, so no required components are added alongside, as
            // Dynamics 365 would add when it is set.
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

    public class ExportSolutionExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is ExportSolutionRequest;

        public Type GetResponsibleRequestType() => typeof(ExportSolutionRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var export = (ExportSolutionRequest)request;
            var solution = ctx.CreateQuery("solution").AsEnumerable().FirstOrDefault(s => s.GetAttributeValue<string>("uniquename") == export.SolutionName)
                ?? throw new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = "No solution " + export.SolutionName }, "No solution " + export.SolutionName);
            var components = ctx.CreateQuery("solutioncomponent").AsEnumerable().Where(c => c.GetAttributeValue<EntityReference>("solutionid")?.Id == solution.Id).ToList();
            var entities = components.Where(c => c.GetAttributeValue<OptionSetValue>("componenttype").Value == 1)
                .Select(c => ctx.CreateMetadataQuery().Single(e => e.MetadataId == c.GetAttributeValue<Guid>("objectid"))).ToList();
            var ribbons = ctx.CreateQuery("ribboncustomization").AsEnumerable().ToDictionary(r => r.GetAttributeValue<string>("entity"), r => XElement.Parse(r.GetAttributeValue<string>("ribbondiffxml")));

            var manifest = new XElement("ImportExportXml", new XElement("SolutionManifest",
                new XElement("UniqueName", export.SolutionName),
                new XElement("Version", solution.GetAttributeValue<string>("version")),
                new XElement("Managed", export.Managed ? 1 : 0),
                new XElement("RootComponents", components.Select(c => c.GetAttributeValue<OptionSetValue>("componenttype").Value == 1
                    ? new XElement("RootComponent", new XAttribute("type", 1), new XAttribute("schemaName", entities.Single(e => e.MetadataId == c.GetAttributeValue<Guid>("objectid")).LogicalName),
                        new XAttribute("behavior", c.GetAttributeValue<OptionSetValue>("rootcomponentbehavior")?.Value ?? 0))
                    : new XElement("RootComponent", new XAttribute("type", c.GetAttributeValue<OptionSetValue>("componenttype").Value), new XAttribute("id", c.GetAttributeValue<Guid>("objectid").ToString("B")),
                        new XAttribute("behavior", c.GetAttributeValue<OptionSetValue>("rootcomponentbehavior")?.Value ?? 0))))));
            var customizations = new XElement("ImportExportXml", new XElement("Entities", entities.Select(e =>
                new XElement("Entity", new XElement("Name", e.SchemaName), ribbons.GetValueOrDefault(e.LogicalName)))));

            // The zip holds only these two files; a Dynamics 365 export also has
            // [Content_Types].xml and the full definition of each entity, not just its name and
            // ribbon.
            using var file = new MemoryStream();
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                foreach (var (name, xml) in new[] { ("solution.xml", manifest), ("customizations.xml", customizations) })
                {
                    using var entry = zip.CreateEntry(name).Open();
                    xml.Save(entry);
                }
            }
            return new ExportSolutionResponse { Results = { ["ExportSolutionFile"] = file.ToArray() } };
        }
    }

    public class ImportSolutionExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is ImportSolutionRequest;

        public Type GetResponsibleRequestType() => typeof(ImportSolutionRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            // The solution is not created here: the AddSolutionComponent calls below fault unless
            // a solution of that unique name is already stored, whereas a Dynamics 365 import
            // creates it.
            using var zip = new ZipArchive(new MemoryStream(((ImportSolutionRequest)request).CustomizationFile), ZipArchiveMode.Read);
            XElement Read(string name)
            {
                using var entry = zip.GetEntry(name).Open();
                return XElement.Load(entry);
            }
            var service = ctx.GetOrganizationService();
            var entities = ctx.CreateMetadataQuery().ToList();

            var manifest = Read("solution.xml").Element("SolutionManifest");
            foreach (var root in manifest.Element("RootComponents").Elements("RootComponent"))
            {
                var type = (int)root.Attribute("type");
                service.Execute(new AddSolutionComponentRequest
                {
                    SolutionUniqueName = (string)manifest.Element("UniqueName"),
                    ComponentType = type,
                    ComponentId = type == 1 ? entities.Single(e => e.LogicalName == (string)root.Attribute("schemaName")).MetadataId.Value : (Guid)root.Attribute("id"),
                    DoNotIncludeSubcomponents = (int?)root.Attribute("behavior") != 0
                });
            }

            foreach (var entity in Read("customizations.xml").Element("Entities").Elements("Entity").Where(e => e.Element("RibbonDiffXml") != null))
            {
                // An entity not already in the metadata makes Single throw, whereas a Dynamics 365
                // import creates it from customizations.xml.
                var logicalName = entities.Single(e => e.SchemaName == entity.Element("Name").Value).LogicalName;
                var stored = ctx.CreateQuery("ribboncustomization").AsEnumerable().FirstOrDefault(r => r.GetAttributeValue<string>("entity") == logicalName);
                var ribbon = new Entity("ribboncustomization", stored?.Id ?? Guid.Empty) { ["entity"] = logicalName, ["ribbondiffxml"] = entity.Element("RibbonDiffXml").ToString() };
                if (stored == null)
                {
                    service.Create(ribbon);
                }
                else
                {
                    service.Update(ribbon);
                }
            }
            return new ImportSolutionResponse();
        }
    }

    public class ExecuteAsyncExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is ExecuteAsyncRequest;

        public Type GetResponsibleRequestType() => typeof(ExecuteAsyncRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var inner = ((ExecuteAsyncRequest)request).Request;
            var service = ctx.GetOrganizationService();
            // The inner request runs at once and its exception reaches the caller, whereas
            // Dynamics 365 queues it and records any failure on the asyncoperation.
            service.Execute(inner);
            // statecode 3 completed, statuscode 30 succeeded
            var job = service.Create(new Entity("asyncoperation") { ["name"] = inner.RequestName, ["statecode"] = new OptionSetValue(3), ["statuscode"] = new OptionSetValue(30) });
            return new ExecuteAsyncResponse { Results = { ["AsyncJobId"] = job } };
        }
    }
}
