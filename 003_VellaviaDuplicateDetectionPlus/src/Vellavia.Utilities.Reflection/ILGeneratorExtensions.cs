/*
 * Supplies the IL-emitting helpers that the accessor and invoker classes share. They pick compact
 * opcodes for integer constants and argument loads, convert between object and typed stack values
 * by boxing, unboxing or casting, and load an element from an object array. The callers chain
 * these calls to build each delegate body.
 */
using System.Reflection.Emit;

namespace Vellavia.Utilities.Reflection
{
    internal static class ILGeneratorExtensions
    {
        public static void LoadConstant(this ILGenerator il, int value)
        {
            // Values 0 to 8 use one-byte opcodes with no operand; -1 and anything above 8 fall
            // through to Ldc_I4 with a four-byte operand.
            switch (value)
            {
                case 0:
                    il.Emit(OpCodes.Ldc_I4_0);
                    break;
                case 1:
                    il.Emit(OpCodes.Ldc_I4_1);
                    break;
                case 2:
                    il.Emit(OpCodes.Ldc_I4_2);
                    break;
                case 3:
                    il.Emit(OpCodes.Ldc_I4_3);
                    break;
                case 4:
                    il.Emit(OpCodes.Ldc_I4_4);
                    break;
                case 5:
                    il.Emit(OpCodes.Ldc_I4_5);
                    break;
                case 6:
                    il.Emit(OpCodes.Ldc_I4_6);
                    break;
                case 7:
                    il.Emit(OpCodes.Ldc_I4_7);
                    break;
                case 8:
                    il.Emit(OpCodes.Ldc_I4_8);
                    break;
                default:
                    il.Emit(OpCodes.Ldc_I4, value);
                    break;
            }
        }

        public static void LoadParameter(this ILGenerator il, int argIndex)
        {
            // Arguments 0 to 3 have dedicated short opcodes; the callers in these files only ever
            // pass 0 or 1.
            switch (argIndex)
            {
                case 0:
                    il.Emit(OpCodes.Ldarg_0);
                    break;
                case 1:
                    il.Emit(OpCodes.Ldarg_1);
                    break;
                case 2:
                    il.Emit(OpCodes.Ldarg_2);
                    break;
                case 3:
                    il.Emit(OpCodes.Ldarg_3);
                    break;
                default:
                    if (argIndex < short.MaxValue)
                    {
                        il.Emit(OpCodes.Ldarg_S, (short)argIndex);
                    }
                    else
                    {
                        il.Emit(OpCodes.Ldarg, argIndex);
                    }
                    break;
            }
        }

        public static void Cast(this ILGenerator il, System.Type from, System.Type to)
        {
            // Value type to object boxes, e.g. int to object emits box int32.
            if (from.IsValueType && !to.IsValueType)
            {
                il.Emit(OpCodes.Box, from);
            }
            else if (!from.IsValueType && to.IsValueType)
            {
                il.Emit(OpCodes.Unbox_Any, to);
            }
            else if (from != to)
            {
                il.Emit(OpCodes.Castclass, to);
            }
        }

        /// <summary>
        /// The array reference must already be on the stack: LoadArrayElement(typeof(object), 2)
        /// appends ldc.i4.2 and then ldelem, which leaves args[2] on the stack.
        /// </summary>
        public static void LoadArrayElement(this ILGenerator il, System.Type type, int index)
        {
            LoadConstant(il, index);
            il.Emit(OpCodes.Ldelem, type);
        }
    }
}
