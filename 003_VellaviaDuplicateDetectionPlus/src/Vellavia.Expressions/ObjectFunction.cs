/*
 * Function backed by a reflected method and an optional target, which is null for static methods.
 * Evaluate passes the argument array through the invoker obtained at construction. The return type
 * comes straight from the method, and parameter types are read from its signature on first
 * request.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ObjectFunction : IEnvironmentFunction
    {
        private readonly MethodInfo _method;
        private readonly FastMethodInvoker _invoker;
        private readonly object _target;
        private Type[] _parameters;

        public ObjectFunction(object target, MethodInfo method)
        {
            _method = method;
            _invoker = FastMethodInvoker.GetMethodInvoker(method);
            _target = target;
        }

        #region Implementation of IEnvironmentFunction

        public string Name => _method.Name;
        public object Evaluate(params object[] parameters) => _invoker.Invoke(_target, parameters);
        public Type ReturnType => _method.ReturnType;

        public Type[] ParameterTypes
        {
            get
            {
                // Built once and kept, so every call returns the same array, and a caller that
                // changes it changes what later callers see.
                if (_parameters == null)
                {
                    var pars = _method.GetParameters();
                    _parameters = new Type[pars.Length];
                    for(var i = 0; i < pars.Length; i++)
                    {
                        _parameters[i] = pars[i].ParameterType;
                    }
                }
                return _parameters;
            }
        }

        public Type[] SuppliedTypes { get; set; }

        #endregion
    }
}
