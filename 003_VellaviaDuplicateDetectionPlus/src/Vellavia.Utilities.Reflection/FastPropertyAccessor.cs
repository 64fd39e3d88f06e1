/*
 * Gets and sets properties through object-typed emitted delegates, falling back to PropertyInfo
 * reflection. GetPropertyAccessor caches one accessor per PropertyInfo under a lock. A
 * SecurityException during building sets a static flag, and every later request then gets an
 * uncached reflection-only accessor. A getter is emitted only for readable properties and a setter
 * only for writable ones. GetValue and SetValue use reflection whenever the matching delegate is
 * absent. SetValue wraps any failure in a TargetInvocationException whose message names the
 * property and value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Reflection
{
    [ComVisible(true)]
    public class FastPropertyAccessor
    {
        private static readonly IDictionary<PropertyInfo, FastPropertyAccessor> Cache = new Dictionary<PropertyInfo, FastPropertyAccessor>();
        /// <summary>
        /// Once set, this flag stays set for the process, so all later accessors skip emitting and
        /// caching.
        /// </summary>
        private static bool _partialTrust;

        private delegate object GetterDelegate(object instance);
        private delegate void SetterDelegate(object instance, object value);

        private readonly GetterDelegate _getter;
        private readonly SetterDelegate _setter;

        private FastPropertyAccessor(PropertyInfo property, bool fast)
        {
            var type = property.DeclaringType;

            PropertyInfo = property;

            if (!fast)
            {
                return;
            }

            if (type.IsInterface)
            {
                // An interface cannot own a DynamicMethod, so this class becomes the owner
                // instead.
                type = GetType();
            }

            if (property.CanRead)
            {
                // Passing true also returns non-public accessors, so a property with a private
                // getter still gets an emitted delegate.
                var method = property.GetGetMethod(true);
                var getter = new DynamicMethod("", typeof(object), new[] { typeof(object) }, type);
                var il = getter.GetILGenerator();

                il.LoadParameter(0);
                il.Cast(typeof(object), property.DeclaringType);
                // Callvirt reaches overridden getters and throws NullReferenceException on a null
                // instance; GetValue does not wrap that.
                il.Emit(OpCodes.Callvirt, method);
                il.Cast(property.PropertyType, typeof(object));
                il.Emit(OpCodes.Ret);

                _getter = (GetterDelegate) getter.CreateDelegate(typeof (GetterDelegate));
            }

            if (property.CanWrite)
            {
                var method = property.GetSetMethod(true);
                var setter = new DynamicMethod("", null, new[] { typeof(object), typeof(object) }, type);
                var il = setter.GetILGenerator();

                il.LoadParameter(0);
                il.Cast(typeof(object), property.DeclaringType);
                il.LoadParameter(1);
                // For an int property, a boxed long or a null value makes the unbox throw
                // InvalidCastException or NullReferenceException, which SetValue then wraps.
                il.Cast(typeof(object), property.PropertyType);
                il.Emit(OpCodes.Callvirt, method);
                il.Emit(OpCodes.Ret);

                _setter = (SetterDelegate) setter.CreateDelegate(typeof (SetterDelegate));
            }
        }

        public static FastPropertyAccessor GetPropertyAccessor(PropertyInfo property)
        {
            if (_partialTrust)
            {
                return new FastPropertyAccessor(property, false);
            }

            try
            {
                lock (Cache)
                {
                    FastPropertyAccessor invoker;
                    if (!Cache.TryGetValue(property, out invoker))
                    {
                        invoker = new FastPropertyAccessor(property, true);
                        Cache[property] = invoker;
                    }

                    return invoker;
                }
            }
            catch (System.Security.SecurityException)
            {
                _partialTrust = true;
                return new FastPropertyAccessor(property, false);
            }
        }

        public static FastPropertyAccessor GetPropertyAccessor(Type type, string name)
        {
            // GetProperty finds public properties; when none matches, the interfaces are searched,
            // which covers explicit implementations and base-interface members of an interface
            // type.
            var property = type.GetProperty(name);

            if (property == null)
            {
                foreach (var interfaceType in type.GetInterfaces())
                {
                    property = interfaceType.GetProperty(name);
                    if (property != null)
                    {
                        break;
                    }
                }
            }

            return GetPropertyAccessor(property);
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public object GetValue(object instance)
        {
            // _getter is null in reflection mode and for properties that cannot be read.
            if (_getter != null)
            {
                return _getter(instance);
            }

            return PropertyInfo.GetValue(instance);
        }

        public void SetValue(object instance, object value)
        {
            // Failures from both the emitted setter and reflection land in the same catch, so
            // callers see one exception type.
            try
            {
                if (_setter != null)
                {
                    _setter(instance, value);
                }
                else
                {
                    PropertyInfo.SetValue(instance, value);
                }
            }
            catch (Exception e)
            {
                var msg = "Error setting property " + PropertyInfo.Name + " to ";
                if (value == null)
                {
                    msg += "null";
                }
                else
                {
                    // Setting Age to "x" produces "Error setting property Age to x
                    // [System.String]".
                    msg += value + " [" + value.GetType().FullName + "]";
                }

                throw new TargetInvocationException(msg, e);
            }
        }
    }
}
