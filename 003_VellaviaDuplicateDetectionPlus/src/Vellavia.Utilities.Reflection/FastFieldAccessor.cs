/*
 * Reads and writes a field through emitted delegates that take and return object. GetFieldAccessor
 * caches one accessor per FieldInfo under a lock. The constructor emits a getter that casts the
 * instance to the declaring type, loads the field and boxes a value-type result. It also emits a
 * setter that casts or unboxes the incoming value to the field type before storing it.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Reflection
{
    [ComVisible(true)]
    public class FastFieldAccessor
    {
        private static readonly IDictionary<FieldInfo, FastFieldAccessor> Cache = new Dictionary<FieldInfo, FastFieldAccessor>();

        private delegate object GetterDelegate(object instance);
        private delegate void SetterDelegate(object instance, object value);

        private readonly GetterDelegate _getter;
        private readonly SetterDelegate _setter;

        private FastFieldAccessor(FieldInfo field)
        {
            FieldInfo = field;

            // Owning the dynamic method by the declaring type lets the IL load fields of that
            // type, including non-public ones.
            var getter = new DynamicMethod("", typeof(object), new[] { typeof(object) }, field.DeclaringType);
            var il = getter.GetILGenerator();

            il.LoadParameter(0);
            il.Cast(typeof(object), field.DeclaringType);
            il.Emit(OpCodes.Ldfld, field);
            // Boxes value-type fields so an int field comes back as a boxed int; reference-type
            // fields need no conversion here.
            il.Cast(field.FieldType, typeof(object));
            il.Emit(OpCodes.Ret);

            _getter = (GetterDelegate) getter.CreateDelegate(typeof (GetterDelegate));

            var setter = new DynamicMethod("", null, new[] { typeof(object), typeof(object) }, field.DeclaringType);
            var il2 = setter.GetILGenerator();

            il2.LoadParameter(0);
            il2.Cast(typeof(object), field.DeclaringType);
            il2.LoadParameter(1);
            // For an int field, a boxed int is unboxed here; null or a different boxed type throws
            // at this point when the setter runs.
            il2.Cast(typeof(object), field.FieldType);
            il2.Emit(OpCodes.Stfld, field);
            il2.Emit(OpCodes.Ret);

            _setter = (SetterDelegate) setter.CreateDelegate(typeof (SetterDelegate));
        }

        /// <summary>
        /// The lock keeps the shared cache consistent across threads, and repeated calls with the
        /// same FieldInfo return the same accessor.
        /// </summary>
        public static FastFieldAccessor GetFieldAccessor(FieldInfo field)
        {
            lock (Cache)
            {
                FastFieldAccessor invoker;
                if (!Cache.TryGetValue(field, out invoker))
                {
                    invoker = new FastFieldAccessor(field);
                    Cache[field] = invoker;
                }

                return invoker;
            }
        }

        public FieldInfo FieldInfo { get; private set; }

        public object GetValue(object instance)
        {
            return _getter(instance);
        }

        public void SetValue(object instance, object value)
        {
            _setter(instance, value);
        }
    }
}
