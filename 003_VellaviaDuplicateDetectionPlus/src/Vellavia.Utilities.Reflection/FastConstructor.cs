/*
 * Creates instances of a type through a cached IL-emitted delegate instead of reflection
 * invocation. GetConstructor builds one FastConstructor per type under a lock on the shared cache.
 * The constructor picks the public parameterless constructor or, failing that, the public
 * constructor with the fewest parameters, and emits IL that passes a default value for each
 * argument. CreateInstance then only calls the stored delegate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Reflection
{
    [ComVisible(true)]
    public class FastConstructor
    {
        private static readonly IDictionary<Type, FastConstructor> Cache = new Dictionary<Type, FastConstructor>();

        private delegate object CreateInstanceDelegate();

        private readonly CreateInstanceDelegate _delegate;
        private FastConstructor(Type type)
        {
            var ctor = type.GetConstructor(Type.EmptyTypes);

            // try to get any constructor if no default constructor provided
            if (ctor == null)
            {
                var ctors = type.GetConstructors();
                // Sorting by parameter count puts the shortest constructor first: given (string,
                // int) and (int), the (int) one is chosen and called with 0.
                Array.Sort(ctors, (x, y) => x.GetParameters().Length.CompareTo(y.GetParameters().Length));
                ctor = ctors[0];
            }

            // The dynamic method is owned by the target type, which gives the emitted IL access to
            // that type's members.
            var invoker = new DynamicMethod("", typeof(object), null, type);
            var il = invoker.GetILGenerator();

            foreach (var param in ctor.GetParameters())
            {
                if (param.ParameterType.IsValueType)
                {
                    // The local is never assigned; DynamicMethod zero-initialises locals by
                    // default, so this passes the value type's default, e.g. 0 for int.
                    var temp = il.DeclareLocal(param.ParameterType);
                    il.Emit(OpCodes.Ldloc, temp);
                }
                else
                {
                    // Reference-type parameters receive null.
                    il.Emit(OpCodes.Ldnull);
                }
            }

            il.Emit(OpCodes.Newobj, ctor);
            il.Emit(OpCodes.Ret);

            _delegate = (CreateInstanceDelegate) invoker.CreateDelegate(typeof (CreateInstanceDelegate));
        }

        public static FastConstructor GetConstructor(Type type)
        {
            // The lock keeps the shared Dictionary consistent when several threads request types
            // at once, and each type gets a single instance.
            lock (Cache)
            {
                FastConstructor invoker;
                if (!Cache.TryGetValue(type, out invoker))
                {
                    invoker = new FastConstructor(type);
                    Cache[type] = invoker;
                }

                return invoker;
            }
        }

        public static object CreateInstance(Type type)
        {
            return GetConstructor(type).CreateInstance();
        }

        public object CreateInstance()
        {
            return _delegate();
        }
    }
}
