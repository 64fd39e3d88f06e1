/*
 * Converts text into typed values. ChangeType splits array input on commas and converts each
 * element. ChangeElementType converts a single value to a nullable type, string, char, int, bool,
 * an enum or one of a fixed set of parsed types. Bad input raises FormatException, and any other
 * target type raises NotSupportedException.
 */
namespace Vellavia.Utilities.Reflection
{
	#region Using Directives

	using System;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq.Expressions;

	#endregion Using Directives


	[ComVisible(true)]
	public static class TypeConverter
	{
        public static object ChangeType(string value, Type type)
        {
            // Elements are separated by plain commas with no escaping, so "1,2,3" for int[] gives
            // three elements. Empty or null text gives a zero-length array, not one empty element.
            if (type.IsArray)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                var elementType = type.GetElementType();
                var values = value.Split(',');
                var array = Array.CreateInstance(elementType, values.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    array.SetValue(ChangeElementType(values[i], elementType), i);
                }
                return array;
            }
            return ChangeElementType(value, type);
        }

        public static T ChangeType<T>(string value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        private static object ChangeElementType(string value, Type type)
        {
            // For a Nullable<> target, empty text becomes null. Otherwise conversion continues
            // with the underlying type, so "5" for int? yields a boxed 5.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (string.IsNullOrEmpty(value)) return null;
                type = type.GetGenericArguments()[0];
            }
            if (type == typeof(string)) return value;
            if (type == typeof(char))
            {
                // A single character is returned as it is. TAB is the only longer form accepted,
                // and it maps to a tab character.
                if (value.Length == 1) return value[0];
                if (value == "TAB") return '\t';
                throw new FormatException("Unable to convert [" + value + "] to char");
            }
            // int and bool share this path. Empty text means 0, which is false for bool. A bool
            // first accepts true/false text, then falls back to an integer where any nonzero value
            // is true, so "2" gives true.
            if (type == typeof(int) || type == typeof(bool))
            {
                int intValue;
                if (string.IsNullOrEmpty(value))
                {
                    intValue = 0;
                }
                else
                {
                    bool boolValue;
                    if (type == typeof(bool) && bool.TryParse(value.Trim(), out boolValue))
                    {
                        return boolValue;
                    }
                    if (!int.TryParse(value.Trim(), out intValue))
                    {
                        throw new FormatException("Unable to convert [" + value.Trim() + "] to int");
                    }
                }
                if (type == typeof(int)) return intValue;
                return Convert.ToBoolean(intValue);
            }
            if (type.IsEnum)
            {
                int intValue;
                // Enums are tried in three steps. A number is converted directly. Next, the
                // generic Enum.TryParse is called through reflection with | turned into a comma,
                // so "A|B" combines flag names. Last, the public fields are scanned.
                if (int.TryParse(value, out intValue))
                {
                    return Enum.ToObject(type, intValue);
                }

                var genericTryParse = typeof(Enum).GetMethods()
                                    .Single(m => m.Name == "TryParse" && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(string))
                                    .MakeGenericMethod(type);
                object[] args = new object[] { value.Replace("|", ","), null };
                if ((bool)genericTryParse.Invoke(null, args))
                {
                    return args[1];
                }

                foreach (var member in type.GetFields())
                {
                    // A field matches on its full name, ignoring case, or when a one-letter value
                    // begins its name. The first field that matches wins, so "b" picks the first
                    // field whose name starts with B.
                    if (((value.Length == 1) && member.Name.StartsWith(value, StringComparison.OrdinalIgnoreCase)) ||
                        member.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        return member.GetValue(null);
                    }
                }

                throw new FormatException("Unknown value [" + value + "] for enum type [" + type.FullName + "]");
            }

            // The remaining types use the framework parsers under the current culture.
            // NumberStyles.Any lets numbers carry thousands separators, a currency symbol or an
            // exponent. Any parser exception is rethrown as a FormatException with the original as
            // its inner exception.
            try
            {
                if (type == typeof(DateTime)) return DateTime.Parse(value);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(value);
                if (type == typeof(long)) return long.Parse(value, NumberStyles.Any);
                if (type == typeof(decimal)) return decimal.Parse(value, NumberStyles.Any);
                if (type == typeof(double)) return double.Parse(value, NumberStyles.Any);
                if (type == typeof(float)) return float.Parse(value, NumberStyles.Any);
                if (type == typeof(Guid)) return Guid.Parse(value);
            }
            catch (Exception x)
            {
                throw new FormatException(string.Format("Error converting value '{0}' to type {1}", value, type), x);
            }

            throw new NotSupportedException("Unsupported type [" + type.FullName + "]. Only properties of type string, char, int, long, decimal, double, float, bool, Guid, Enum, DateTime and TimeSpan can be deserialized");
        }
    }
}
