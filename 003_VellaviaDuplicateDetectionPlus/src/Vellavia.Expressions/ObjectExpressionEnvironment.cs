/*
 * Exposes a target object's public properties as fields and its public methods as functions bound
 * to that object. Fields use the case-sensitive default. The function set starts with all
 * defaults, and the object's methods are added as extra overloads. These include inherited methods
 * such as ToString and property accessors such as get_Name, since GetMethods returns them too.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ObjectExpressionEnvironment : IExpressionEnvironment
    {
        public ObjectExpressionEnvironment(object target)
        {
            Fields =  new ObjectExpressionFields(target);
            Functions = new ObjectExpressionFunctions(target);
        }

        public IEnvironmentFields Fields { get; }
        public IEnvironmentFunctions Functions { get; }

        private class ObjectExpressionFields : Fields
        {
            public ObjectExpressionFields(object target)
            {
                foreach (var property in target.GetType().GetProperties())
                {
                    base.Add(new ObjectField(target, property));
                }
            }
        }


        private class ObjectExpressionFunctions : Functions
        {
            public ObjectExpressionFunctions(object target)
            {
                var methods = target.GetType().GetMethods();

                foreach (var method in methods)
                {
                    var function = new ObjectFunction(target, method);
                    Add(function);
                }
            }
        }
    }
}
