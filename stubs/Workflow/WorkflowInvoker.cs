// Stand-in for System.Activities.WorkflowInvoker: runs one CodeActivity with its in-arguments given by name and
// answers its out-arguments by name, the extensions (workflow context, services) reachable through GetExtension.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Activities
{
    /// <summary>
    /// Runs a CodeActivity, passing named inputs to its InArgument properties and returning
    /// OutArgument values by name.
    /// </summary>
    public sealed class WorkflowInvoker
    {
        readonly CodeActivity activity;

        public WorkflowInvoker(CodeActivity activity)
        {
            this.activity = activity;
        }

        public IList<object> Extensions { get; } = new List<object>();

        public IDictionary<string, object> Invoke(IDictionary<string, object> inputs)
        {
            var context = new CodeActivityContext(Extensions);
            var arguments = activity.GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType && (p.PropertyType.GetGenericTypeDefinition() == typeof(InArgument<>) || p.PropertyType.GetGenericTypeDefinition() == typeof(OutArgument<>)))
                .ToList();
            foreach (var property in arguments)
            {
                var argument = property.GetValue(activity) ?? Activator.CreateInstance(property.PropertyType);
                property.SetValue(activity, argument);
                // Unmatched inputs are ignored here; the real WorkflowInvoker throws.
                if (inputs.TryGetValue(property.Name, out var value) && property.PropertyType.GetGenericTypeDefinition() == typeof(InArgument<>))
                {
                    context.Values[argument] = value;
                }
            }

            activity.Run(context);

            return arguments.Where(p => p.PropertyType.GetGenericTypeDefinition() == typeof(OutArgument<>))
                .ToDictionary(p => p.Name, p => context.Values.TryGetValue(p.GetValue(activity), out var value) ? value : null);
        }
    }
}
