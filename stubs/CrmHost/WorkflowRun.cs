// Host stand-in (Dynamics 365 can't be had here): runs a workflow activity (a CodeActivity, through the workflow
// stand-in in stubs/Workflow) as the CRM workflow host does, with the scenario's "arguments" as its in-arguments;
// its out-arguments become the run's output parameters.
using System;
using System.Activities;
using System.Linq;
using System.Reflection;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public class WorkflowRun : IPlugin
    {
        readonly Type activityType;
        readonly JToken arguments;

        public WorkflowRun(Type activityType, JToken arguments)
        {
            this.activityType = activityType;
            this.arguments = arguments;
        }

        public static bool IsActivity(Type type) => typeof(CodeActivity).IsAssignableFrom(type);

        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var invoker = new WorkflowInvoker((CodeActivity)Activator.CreateInstance(activityType));
            invoker.Extensions.Add(WorkflowContext.For(context));
            invoker.Extensions.Add(serviceProvider.GetService(typeof(IOrganizationServiceFactory)));
            invoker.Extensions.Add(serviceProvider.GetService(typeof(ITracingService)));
            var outputs = invoker.Invoke(Values.ReadParameters(arguments).ToDictionary(a => a.Key, a => a.Value));
            foreach (var output in outputs)
            {
                context.OutputParameters[output.Key] = output.Value;
            }
        }

        /// <summary>The plug-in context seen as the workflow context: all of IWorkflowContext's members are IExecutionContext's.</summary>
        public class WorkflowContext : DispatchProxy
        {
            IExecutionContext context;

            public static IWorkflowContext For(IExecutionContext context)
            {
                var proxy = Create<IWorkflowContext, WorkflowContext>();
                ((WorkflowContext)(object)proxy).context = context;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Invoke(context, args);
        }
    }
}
