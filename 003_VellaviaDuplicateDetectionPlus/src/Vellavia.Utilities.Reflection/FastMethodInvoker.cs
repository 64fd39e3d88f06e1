/*
 * Calls a method through an object-typed delegate emitted with IL, falling back to
 * MethodInfo.Invoke when emitting is not permitted. GetMethodInvoker caches one invoker per
 * MethodInfo under a lock. If building one throws SecurityException, a static flag is set, and
 * every later request gets an uncached invoker with no delegate. Invoke uses the delegate when
 * present and reflection otherwise. The name-based overload resolves the method on the type, then
 * on its interfaces.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Reflection
{
    [ComVisible(true)]
    public class FastMethodInvoker
    {
        private static readonly IDictionary<MethodInfo, FastMethodInvoker> Cache = new Dictionary<MethodInfo, FastMethodInvoker>();
        /// <summary>
        /// Once set this flag is never cleared, so the whole process stays on reflection for the
        /// rest of its life.
        /// </summary>
        private static bool _partialTrust;

        private delegate object InvokeDelegate(object instance, object[] args);

        private readonly InvokeDelegate _delegate;

        private FastMethodInvoker(MethodInfo method, bool fast)
        {
            var type = method.DeclaringType;

            MethodInfo = method;

            if (!fast)
            {
                // Without a delegate, Invoke goes through MethodInfo.Invoke.
                return;
            }

            // A DynamicMethod cannot be owned by an interface, so this class is used as the owner
            // instead.
            if (type.IsInterface)
            {
                type = GetType();
            }

            var invoker = new DynamicMethod("", typeof(object), new[] { typeof(object), typeof(object[]) }, type);
            var il = invoker.GetILGenerator();

            // Static methods take no instance, so argument 0 is ignored for them.
            if (!method.IsStatic)
            {
                il.LoadParameter(0);
                il.Cast(typeof(object), method.DeclaringType);
            }

            var parameters = method.GetParameters();

            // Each args[i] is converted to its parameter type: for (int, string) with {5, "a"},
            // element 0 is unboxed to int and element 1 cast to string. An array shorter than the
            // parameter list throws IndexOutOfRangeException.
            for (var i = 0; i < parameters.Length; i++)
            {
                il.LoadParameter(1);
                il.LoadArrayElement(typeof(object), i);
                il.Cast(typeof(object), parameters[i].ParameterType);
            }

            if (method.IsStatic)
            {
                il.Emit(OpCodes.Call, method);
            }
            else
            {
                // Callvirt dispatches to overrides and throws NullReferenceException on a null
                // instance.
                il.Emit(OpCodes.Callvirt, method);
            }

            // Void methods push null so the delegate always has a value to return.
            if (method.ReturnType != typeof(void))
            {
                il.Cast(method.ReturnType, typeof(object));
            }
            else
            {
                il.Emit(OpCodes.Ldnull);
            }

            il.Emit(OpCodes.Ret);

            _delegate = (InvokeDelegate) invoker.CreateDelegate(typeof (InvokeDelegate));
        }

        public static FastMethodInvoker GetMethodInvoker(MethodInfo method)
        {
            if (_partialTrust)
            {
                return new FastMethodInvoker(method, false);
            }

            try
            {
                lock (Cache)
                {
                    FastMethodInvoker invoker;
                    if (!Cache.TryGetValue(method, out invoker))
                    {
                        invoker = new FastMethodInvoker(method, true);
                        Cache[method] = invoker;
                    }

                    return invoker;
                }
            }
            catch (System.Security.SecurityException)
            {
                // Any SecurityException raised while building an invoker switches the whole class
                // to reflection mode.
                _partialTrust = true;
                return new FastMethodInvoker(method, false);
            }
        }

        public static FastMethodInvoker GetMethodInvoker(Type type, string name, Type[] parameters)
        {
            var method = type.GetMethod(name, parameters);

            if (method == null)
            {
                // Searching interfaces finds members that GetMethod on the type itself misses,
                // such as explicitly implemented methods, or methods inherited from base
                // interfaces when type is an interface.
                foreach (var interfaceType in type.GetInterfaces())
                {
                    method = interfaceType.GetMethod(name, parameters);
                    if (method != null)
                    {
                        break;
                    }
                }
            }

            return GetMethodInvoker(method);
        }

        public MethodInfo MethodInfo { get; private set; }

        public object Invoke(object instance, object[] args)
        {
            if(_delegate != null)
            {
                return _delegate(instance, args);
            }

            // In reflection mode MethodInfo.Invoke wraps exceptions thrown by the method in
            // TargetInvocationException, which the delegate path does not.
            return MethodInfo.Invoke(instance, args);
        }
    }
}
