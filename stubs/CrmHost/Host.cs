// Host stand-in (Dynamics 365 can't be had here): runs one plug-in of the three Vellavia assemblies the way the
// CRM pipeline calls it, on FakeXrmEasy's in-memory organisation, from a scenario (README, "Scenario format").
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.Enums;
using FakeXrmEasy.Middleware;
using FakeXrmEasy.Middleware.Crud;
using FakeXrmEasy.Middleware.Messages;
using FakeXrmEasy.Plugins;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public class HostResult
    {
        public IXrmFakedContext Context { get; set; }
        public ParameterCollection Inputs { get; set; }
        public ParameterCollection Outputs { get; set; }
        public ParameterCollection SharedVariables { get; set; }
        public string[] Trace { get; set; }
        public RecordingOrganizationService Changes { get; set; }
        public string Error { get; set; }

        public object Target => Inputs.TryGetValue("Target", out object target) ? target : null;

        public JObject ToJson() => new JObject
        {
            ["error"] = Error,
            ["outputs"] = Values.Write(Outputs),
            ["target"] = Values.Write(Target),
            ["inputs"] = Values.Write(Inputs),
            ["sharedVariables"] = Values.Write(SharedVariables),
            ["trace"] = new JArray(Trace),
            ["created"] = new JArray(Changes.Created.Select(Values.WriteEntity)),
            ["updated"] = new JArray(Changes.Updated.Select(Values.WriteEntity)),
            ["deleted"] = new JArray(Changes.Deleted.Select(Values.Write))
        };
    }

    public static class Host
    {
        static readonly string[] PluginAssemblies = { "Vellavia.ConsentManager", "Vellavia.Crm.CompanyInformation", "Vellavia.DuplicateDetectionPlus" };

        public static IXrmFakedContext NewOrganisation() => MiddlewareBuilder.New()
            .AddCrud()
            .AddFakeMessageExecutors(Assembly.GetAssembly(typeof(FakeXrmEasy.FakeMessageExecutors.AddListMembersListRequestExecutor)))
            .AddFakeMessageExecutors(typeof(Host).Assembly) // the executors of stubs/CrmHost for messages FakeXrmEasy lacks
            .UseMessages()
            .UseCrud()
            .SetLicense(FakeXrmEasyLicense.RPL_1_5)
            .Build();

        public static Type FindType(string fullName) => PluginAssemblies.Select(Assembly.Load)
            .Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
            ?? throw new ArgumentException("No plug-in type " + fullName + " in " + string.Join(", ", PluginAssemblies));

        public static HostResult Run(JObject scenario)
        {
            var org = NewOrganisation();
            var recorder = new RecordingOrganizationService(org.GetOrganizationService());
            Values.FetchToQuery = fetch => ((FetchXmlToQueryExpressionResponse)recorder.Execute(new FetchXmlToQueryExpressionRequest { FetchXml = fetch })).Query;

            var organisationId = ReadGuid(scenario["organizationId"]);
            var userId = ReadGuid(scenario["userId"]);
            var businessUnit = new EntityReference("businessunit", ReadGuid(scenario["businessUnitId"]));
            org.CallerProperties.CallerId = new EntityReference("systemuser", userId);
            org.CallerProperties.BusinessUnitId = businessUnit;
            var seeded = ((JArray)scenario["records"] ?? new JArray()).Select(r => Values.ReadEntity((JObject)r)).ToList();
            seeded.Where(e => e.Id == Guid.Empty).ToList().ForEach(e => e.Id = Guid.NewGuid());
            seeded.Add(new Entity("organization", organisationId) { ["name"] = "Organisation" });
            seeded.Add(new Entity("systemuser", userId) { ["fullname"] = "User", ["businessunitid"] = businessUnit });
            seeded.Add(new Entity("businessunit", businessUnit.Id) { ["name"] = "Business unit", ["organizationid"] = new EntityReference("organization", organisationId) });
            org.Initialize(seeded.GroupBy(e => (e.LogicalName, e.Id)).Select(g => g.First()));
            if (scenario["metadata"] is JArray metadata)
            {
                org.InitializeMetadata(metadata.Select(m => Metadata.Read((JObject)m)));
            }

            var context = ReadContext(scenario, organisationId, userId);
            var tracing = org.GetTracingService();
            var result = new HostResult
            {
                Context = org,
                Inputs = context.InputParameters,
                Outputs = context.OutputParameters,
                SharedVariables = context.SharedVariables,
                Changes = recorder
            };

            var properties = new XrmFakedPluginContextProperties(org, recorder, tracing);
            var actions = ((JObject)scenario["actions"] ?? new JObject()).Properties().ToDictionary(p => p.Name, p => FindType((string)p.Value));
            recorder.CustomActions = request => actions.TryGetValue(request.RequestName, out Type handler)
                ? RunStep(handler, request, 30, context, properties, new ParameterCollection())
                : null;
            var steps = ((JArray)scenario["steps"] ?? new JArray()).Select(s => (Message: (string)s["message"], Entity: (string)s["entity"], Stage: (int)s["stage"], Plugin: FindType((string)s["plugin"]))).OrderBy(s => s.Stage).ToList();
            recorder.Steps = (request, response) =>
            {
                var target = TargetOf(request.Parameters)?.LogicalName;
                // A step carries no mode, so every step runs synchronously in this stub. In CRM, a
                // post-operation step registered as asynchronous runs later through the
                // asynchronous service.
                foreach (var step in steps.Where(s => s.Message == request.RequestName && s.Entity == target && (s.Stage == 40) == (response != null)))
                {
                    RunStep(step.Plugin, request, step.Stage, context, properties, response?.Results ?? new ParameterCollection());
                }
            };

            foreach (var setting in (JObject)scenario["settings"] ?? new JObject())
            {
                SetSetting(setting.Key, (string)setting.Value);
            }
            var serviceProvider = properties.GetServiceProvider(context);
            var type = FindType((string)scenario["plugin"]);
            var plugin = WorkflowRun.IsActivity(type) ? new WorkflowRun(type, scenario["arguments"]) : (IPlugin)Activator.CreateInstance(type);
            try
            {
                plugin.Execute(serviceProvider);
            }
            catch (Exception ex) // CRM returns any exception of a plug-in to its caller
            {
                result.Error = ex is InvalidPluginExecutionException ? ex.Message : ex.GetType().FullName + ": " + ex.Message;
            }
            result.Trace = tracing.DumpTrace().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return result;
        }

        // A custom action the plug-in sends, or a message with a step registered for it, runs its plug-in class in a child context.
        static OrganizationResponse RunStep(Type handler, OrganizationRequest request, int stage, XrmFakedPluginExecutionContext parent, XrmFakedPluginContextProperties properties, ParameterCollection outputs)
        {
            var target = TargetOf(request.Parameters);
            // The child context gets no entity images, a fresh SharedVariables collection and the
            // default Mode. In CRM, a step receives the pre- and post-images registered for it,
            // and the plug-ins in one message's pipeline share their shared variables.
            var context = new XrmFakedPluginExecutionContext
            {
                MessageName = request.RequestName,
                Stage = stage,
                Depth = parent.Depth + 1,
                PrimaryEntityName = target?.LogicalName ?? "none",
                PrimaryEntityId = target?.Id ?? Guid.Empty,
                UserId = parent.UserId,
                InitiatingUserId = parent.InitiatingUserId,
                OrganizationId = parent.OrganizationId,
                CorrelationId = parent.CorrelationId,
                InputParameters = request.Parameters,
                OutputParameters = outputs,
                SharedVariables = new ParameterCollection(),
                PreEntityImages = new EntityImageCollection(),
                PostEntityImages = new EntityImageCollection(),
                ParentContext = parent
            };
            ((IPlugin)Activator.CreateInstance(handler)).Execute(properties.GetServiceProvider(context));
            return new OrganizationResponse { ResponseName = request.RequestName, Results = context.OutputParameters };
        }

        /// <summary>Sets a plug-in assembly's Properties.Settings value, such as a web service's URL, for this process.</summary>
        public static void SetSetting(string name, string value)
        {
            var settings = PluginAssemblies.Select(Assembly.Load).SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(ApplicationSettingsBase).IsAssignableFrom(t) && t.GetProperty(name) != null)
                ?? throw new ArgumentException("No setting " + name + " in " + string.Join(", ", PluginAssemblies));
            ((ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null))[name] = value;
        }

        static XrmFakedPluginExecutionContext ReadContext(JObject scenario, Guid organisationId, Guid userId)
        {
            var inputs = Values.ReadParameters(scenario["inputs"]);
            var target = TargetOf(inputs);
            var context = new XrmFakedPluginExecutionContext
            {
                MessageName = (string)scenario["message"],
                Stage = (int?)scenario["stage"] ?? 40,
                Mode = (int?)scenario["mode"] ?? 0,
                Depth = (int?)scenario["depth"] ?? 1,
                PrimaryEntityName = (string)scenario["primaryEntity"] ?? target?.LogicalName ?? "none",
                PrimaryEntityId = target?.Id ?? Guid.Empty,
                UserId = userId,
                InitiatingUserId = scenario["initiatingUserId"] == null ? userId : ReadGuid(scenario["initiatingUserId"]),
                OrganizationId = organisationId,
                OrganizationName = "Organisation",
                CorrelationId = Guid.NewGuid(),
                InputParameters = inputs,
                OutputParameters = Values.ReadParameters(scenario["outputs"]),
                SharedVariables = Values.ReadParameters(scenario["sharedVariables"]),
                PreEntityImages = ReadImages(scenario["preImages"]),
                PostEntityImages = ReadImages(scenario["postImages"])
            };
            if (scenario["parent"] is JObject parent)
            {
                // The parent context gets only these fields, with empty images and outputs and no
                // correlation id. In CRM, the parent context is the full context of the operation
                // that caused this one.
                context.ParentContext = new XrmFakedPluginExecutionContext
                {
                    MessageName = (string)parent["message"],
                    Stage = (int?)parent["stage"] ?? 40,
                    Depth = context.Depth - 1,
                    UserId = userId,
                    InitiatingUserId = context.InitiatingUserId,
                    OrganizationId = organisationId,
                    PrimaryEntityName = context.PrimaryEntityName,
                    InputParameters = Values.ReadParameters(parent["inputs"]),
                    OutputParameters = new ParameterCollection(),
                    SharedVariables = Values.ReadParameters(parent["sharedVariables"]),
                    PreEntityImages = new EntityImageCollection(),
                    PostEntityImages = new EntityImageCollection()
                };
            }
            return context;
        }

        // The Target input parameter, an entity or a reference, as a reference.
        static EntityReference TargetOf(ParameterCollection parameters) =>
            parameters.TryGetValue("Target", out object t) ? (t as Entity)?.ToEntityReference() ?? t as EntityReference : null;

        static EntityImageCollection ReadImages(JToken token)
        {
            var images = new EntityImageCollection();
            foreach (var image in (JObject)token ?? new JObject())
            {
                images[image.Key] = Values.ReadEntity((JObject)image.Value);
            }
            return images;
        }

        static Guid ReadGuid(JToken token) => token == null ? Guid.NewGuid() : Guid.Parse((string)token);
    }
}
