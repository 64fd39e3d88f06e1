// Stand-in for System.Activities (Windows Workflow Foundation, which .NET does not have): only the members that
// 001's FindCompanyInformationActivity uses. Argument values live in the context that runs the activity.
using System.Collections.Generic;
using System.Linq;

namespace System.Activities
{
    public abstract class CodeActivity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal void Run(CodeActivityContext context) => Execute(context);
    }

    public sealed class CodeActivityContext
    {
        internal readonly Dictionary<object, object> Values = new Dictionary<object, object>();
        internal readonly IList<object> Extensions;

        internal CodeActivityContext(IList<object> extensions)
        {
            Extensions = extensions;
        }

        public T GetExtension<T>() where T : class => Extensions.OfType<T>().FirstOrDefault();
    }

    public sealed class InArgument<T>
    {
        public T Get(CodeActivityContext context) => context.Values.TryGetValue(this, out var value) ? (T)value : default;
    }

    public sealed class OutArgument<T>
    {
        public void Set(CodeActivityContext context, T value) => context.Values[this] = value;
    }
}
