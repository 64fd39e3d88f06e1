/*
 * Decides whether a value of one runtime type can be used where another type is expected,
 * following the C# implicit conversion rules. When one applies it returns a delegate that converts
 * a boxed value; otherwise it returns null. GetImplicitConversion is the entry point: it tries
 * identity, numeric, enumeration, reference, boxing, constant and user-defined conversions in that
 * order. It stores each outcome, including failures, in a shared cache. The user-defined step
 * calls back into GetImplicitConversion to bridge the source to an operator's parameter, and the
 * operator's result to the target.
 */
namespace Vellavia.Utilities.Reflection
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;
   using System.Runtime.InteropServices;


   [ComVisible(true)]
   public static class ImplicitTypeConverter
   {
      /// <summary>
      /// Keys look like "System.Int32 -&gt; System.Int64 (literal 5)". A stored null records that
      /// no conversion exists, so that search is not repeated. Each access is locked because the
      /// dictionary is shared across callers.
      /// </summary>
      private static readonly Dictionary<string, Func<object,object>> Cache = new Dictionary<string, Func<object, object>>();


      /// <summary>
      /// A null from stands for a source with no type, and then only the null-literal conversion
      /// can succeed. isLiteral and literal describe a constant source, which the constant,
      /// zero-to-enum and null-literal rules need. The returned delegate expects the value boxed as
      /// from.
      /// </summary>
      public static Func<object,object> GetImplicitConversion (Type from, Type to, bool isLiteral, object literal)
      {
         if (to == null) return null;

         var key = (from == null ? "void" : from.FullName) + " -> " + to.FullName;
         // The literal value is part of the key because the constant rules depend on it: int 200
         // to byte converts, but int 300 to byte does not.
         if (isLiteral)
         {
            if (literal == null) key += " (literal null)";
            else key += " (literal " + literal + ")";
         }

         Func<object, object> func;
         bool found;
         lock (Cache)
         {
            found = Cache.TryGetValue(key, out func);
         }

         // found is tested rather than func, because a cached null is a valid answer.
         if (found) return func;

         // The first non-null result wins, so built-in rules take precedence over user-defined
         // operators. With a null from, the chain stops after the reference step, the only one
         // that handles an untyped null.
         func = GetIdentityConversion(from, to)
            ?? GetImplicitNumericConversion(from, to)
            ?? GetImplicitEnumerationConversion(from, to, isLiteral, literal)
            ?? GetImplicitReferenceConversion(from, to, isLiteral, literal)
            ?? (from == null ? null : GetImplicitBoxingConversion(from, to)
            ?? GetImplicitConstantConversion(from, to, isLiteral, literal)
            ?? GetUserDefinedImplicitConversion(from, to));

         // Lookup and store take the lock separately, so two callers may build the same entry at
         // once; the later write replaces the earlier one.
         lock (Cache)
         {
            Cache[key] = func;
         }

         return func;
      }

      // It is a special type comparison: if the two specific types aren't equal, then we need to seek for an implicit casting
      public static int CompareTypeConversion(Type s, Type t1, Type t2)
      {
         // Returns 1 when t1 is the better target for an argument of type s, -1 when t2 is, and 0
         // for no preference. For example, s = int, t1 = long and t2 = double gives 1, because
         // long converts implicitly to double but double does not convert to long.
         if (t1 == t2) return 0;
         if (s == t1) return 1;
         if (s == t2) return -1;

         // If one of the methods is a result of implicit conversions, then mark it as worse than others
         Func<object, object> conv1 = GetImplicitConversion(t1, t2, false, null);
         Func<object, object> conv2 = GetImplicitConversion(t2, t1, false, null);
         if (conv1 != null && conv2 == null) return 1;
         if (conv2 != null && conv1 == null) return -1;

         // Utilize standard conversion rules
         if (t1 == typeof(sbyte))
         {
            // When neither type converts to the other, a signed type is preferred over these
            // unsigned ones; t1 = short and t2 = ushort returns 1.
            if (
               t2 == typeof(byte) ||
               t2 == typeof(ushort) ||
               t2 == typeof(uint) ||
               t2 == typeof(ulong)
               ) return 1;
         }

         if (t2 == typeof(sbyte))
         {
            if (
               t1 == typeof(byte) ||
               t1 == typeof(ushort) ||
               t1 == typeof(uint) ||
               t1 == typeof(ulong)
               ) return -1;
         }

         if (t1 == typeof(short))
         {
            if (
               t2 == typeof(ushort) ||
               t2 == typeof(uint) ||
               t2 == typeof(ulong)
               ) return 1;
         }

         if (t2 == typeof(short))
         {
            if (
               t1 == typeof(ushort) ||
               t1 == typeof(uint) ||
               t1 == typeof(ulong)
               ) return -1;
         }

         if (t1 == typeof(int))
         {
            if (
               t2 == typeof(uint) ||
               t2 == typeof(ulong)
               ) return 1;
         }

         if (t2 == typeof(int))
         {
            if (
               t1 == typeof(uint) ||
               t1 == typeof(ulong)
               ) return -1;
         }

         if (t1 == typeof(long) && t2 == typeof(ulong)) return 1;
         if (t2 == typeof(long) && t1 == typeof(ulong)) return -1;

         return 0;
      }


      static Func<object, object> GetIdentityConversion (Type from, Type to)
      {
         if (from == to) return o => o;
         return null;
      }

      /// <summary>
      /// Searches public op_Implicit operators on from, its direct base class and to. It keeps
      /// those whose parameter accepts from and whose result fits to. It then picks the most
      /// specific parameter type and the most general return type, and wraps that one operator
      /// between standard conversions. Null means no operator applies or the choice is ambiguous.
      /// </summary>
      static Func<object, object> GetUserDefinedImplicitConversion (Type from, Type to)
      {
         // Get every type to collect possible conversion
         var types = new List<Type>();

         if (from.IsClass || from.IsValueType) types.Add(from);
         if (from.IsClass && from.BaseType != null) types.Add(from.BaseType);

         if (to.IsClass || to.IsValueType) types.Add(to);

         var allCandidates = new List<MethodInfo>();
         allCandidates.AddRange(
            types
               .SelectMany(type =>
                  type.GetMethods().Where(m =>
                     m.Name == "op_Implicit" &&
                     m.GetParameters()[0].ParameterType.IsAssignableFrom(from) &&
                     to.IsAssignableFrom(m.ReturnType)
                  )
               )
            );
         
         if (allCandidates.Count == 0) return null;

         // Find the matching input type
         Type matchingInputType = null;

         // An operator taking exactly from is preferred; otherwise the most derived parameter type
         // wins. For example, parameters {object, Base} with from = Derived choose Base.
         if (allCandidates.Any(m => m.GetParameters()[0].ParameterType == from))
         {
            matchingInputType = from;
         }

         if (matchingInputType == null)
         {
            matchingInputType = GetMostEncompassedType(
               allCandidates
                  .Select(m => m.GetParameters()[0].ParameterType)
                  .Distinct()
                  .ToArray()
            );
         }

         if (matchingInputType == null) return null;

         // Find the matching output type
         Type matchingOutputType = null;

         // Likewise, an exact return of to wins; otherwise the most general return type does, so
         // returns {Derived, Base} with to = object choose Base.
         if (allCandidates.Any(m => m.ReturnType == to))
         {
            matchingOutputType = to;
         }

         if (matchingOutputType == null)
         {
            matchingOutputType = GetMostEncompassingType(
               allCandidates
                  .Select(m => m.ReturnType)
                  .Distinct()
                  .ToArray()
            );
         }

         if (matchingOutputType == null) return null;

         // Check whether there are overloading operators of this type here
         var exactCandidates =
            allCandidates
               .Select(m => new { m, to = m.ReturnType, from = m.GetParameters()[0].ParameterType })
               .Where(_ => _.from == matchingInputType && _.to == matchingOutputType)
               .ToList();

         // Zero matches means the best parameter and the best return type came from different
         // operators; more than one means the choice is ambiguous.
         if (exactCandidates.Count != 1) return null;


         // Find input conversion
         Func<object, object> inputConversion = o => o;

         // If the operator's parameter is wider than from, the argument first passes through the
         // standard conversion to it, found recursively through the cache.
         if (from != matchingInputType)
         {
            inputConversion = GetImplicitConversion(from, matchingInputType, false, null);
         }

         // Find specific overloaded implicit operator
         var specificConversions =
            allCandidates
               .Where(m =>
                  m.GetParameters()[0].ParameterType == matchingInputType &&
                  m.ReturnType == matchingOutputType
               )
               .ToList();

         if (specificConversions.Count != 1) return null;
         // The operator is static, so Invoke gets a null target.
         var specificConversion = new Func<object,object>(o => specificConversions[0].Invoke(null, new object[]{o}));

         // Find output conversion
         Func<object, object> outputConversion = o => o;

         if (to != matchingOutputType)
         {
            outputConversion = GetImplicitConversion(matchingOutputType, to, false, null);
         }

         // Return the conversion
         return o =>
         {
            var g = inputConversion(o);
            var h = specificConversion(g);
            return outputConversion(h);
         };
      }

      /// <summary>
      /// Returns the only type that every other type in the array is assignable from, meaning the
      /// most derived one, or null if no type or several qualify. A one-element array returns that
      /// element, since All over an empty sequence is true.
      /// </summary>
      static Type GetMostEncompassedType (Type[] types)
      {
         // This is an O(n^2) algorithm
         var results = new List<Type>();

         foreach(var type in types)
         {
            if (types.Except(new []{type}).All(t => t.IsAssignableFrom(type)))
               results.Add(type);
         }
         if (results.Count == 1) return results[0];
         return null;
      }

      /// <summary>
      /// The mirror image: returns the only type assignable from every other type, meaning the most
      /// general one, or null.
      /// </summary>
      static Type GetMostEncompassingType (Type[] types)
      {
         // This is an O(n^2) algorithm
         var results = new List<Type>();

         foreach (var type in types)
         {
            if (types.Except(new[] { type }).All(t => type.IsAssignableFrom(t)))
               results.Add(type);
         }

         if (results.Count == 1) return results[0];
         return null;
      }

      /// <summary>
      /// Lets an int literal narrow to a smaller or unsigned integer type when its value fits, and
      /// a non-negative long literal become ulong; literal must be the boxed constant. For example,
      /// 200 to byte succeeds, while 300 to byte and -1 to uint return null.
      /// </summary>
      static Func<object,object> GetImplicitConstantConversion (Type @from, Type to, bool isLiteral, object literal)
      {
         if (isLiteral && @from == typeof(int)){
            var integer = (int)literal;

            if (to == typeof(sbyte) && integer >= sbyte.MinValue && integer <= sbyte.MaxValue)
               return i => (sbyte)(int)i;
            if (to == typeof(byte) && integer >= 0 && integer <= byte.MaxValue)
               return i => (byte)(int)i;
            if (to == typeof(short) && integer >= short.MinValue && integer <= short.MaxValue)
               return i => (short)(int)i;
            if (to == typeof(ushort) && integer >= 0 && integer <= ushort.MaxValue)
               return i => (ushort)(int)i;
            // uint and ulong need no upper-bound check, since every non-negative int fits.
            if (to == typeof(uint) && integer >= 0)
               return i => (uint)(int)i;
            if (to == typeof(ulong) && integer >= 0)
               return i => (ulong)(int)i;
         }

         if (isLiteral && @from == typeof(long) && to == typeof(ulong))
         {
            var longnum = (long) literal;

            if (longnum >= 0)
               return i => (ulong) (long) i;
         }

         return null;
      }

      /// <summary>
      /// The delegates pass the value through, because an argument of a Func&lt;object, object&gt;
      /// is already boxed.
      /// </summary>
      static Func<object,object> GetImplicitBoxingConversion (Type from, Type to)
      {
         if (from.IsValueType && to == typeof(object))       return o => o;
         if (from.IsValueType && to == typeof(ValueType))    return o => (ValueType)o;
         if (from.IsValueType && to.IsInterface && from.GetInterfaces().Contains(to))
                                                             return o => o;
                                                             
         if (from.IsEnum      && to == typeof(Enum))         return o => (Enum)o;

         return null;
      }
      /// <summary>
      /// Each lambda first unboxes to the exact source type, because unboxing a value as any other
      /// type throws InvalidCastException. Only then does it widen. Some targets, such as int to
      /// float, may lose precision but are still implicit.
      /// </summary>
      static Func<object,object> GetImplicitNumericConversion (Type from, Type to)
      {
         if (from == typeof (sbyte) && to == typeof(short))    return o => (short)(sbyte)o;
         if (from == typeof (sbyte) && to == typeof(int))      return o => (int)(sbyte)o;
         if (from == typeof (sbyte) && to == typeof(long))     return o => (long)(sbyte)o;
         if (from == typeof (sbyte) && to == typeof(float))    return o => (float)(sbyte)o;
         if (from == typeof (sbyte) && to == typeof(double))   return o => (double)(sbyte)o;
         if (from == typeof (sbyte) && to == typeof(decimal))  return o => (decimal)(sbyte)o;

         if (from == typeof (byte) && to == typeof(short))     return o => (short)(byte)o;
         if (from == typeof (byte) && to == typeof(ushort))    return o => (ushort)(byte)o;
         if (from == typeof (byte) && to == typeof(int))       return o => (int)(byte)o;
         if (from == typeof (byte) && to == typeof(uint))      return o => (uint)(byte)o;
         if (from == typeof (byte) && to == typeof(long))      return o => (long)(byte)o;
         if (from == typeof (byte) && to == typeof(ulong))     return o => (ulong)(byte)o;
         if (from == typeof (byte) && to == typeof(float))     return o => (float)(byte)o;
         if (from == typeof (byte) && to == typeof(double))    return o => (double)(byte)o;
         if (from == typeof (byte) && to == typeof(decimal))   return o => (decimal)(byte)o;

         if (from == typeof (short) && to == typeof(int))      return o => (int)(short)o;
         if (from == typeof (short) && to == typeof(long))     return o => (long)(short)o;
         if (from == typeof (short) && to == typeof(float))    return o => (float)(short)o;
         if (from == typeof (short) && to == typeof(double))   return o => (double)(short)o;
         if (from == typeof (short) && to == typeof(decimal))  return o => (decimal)(short)o;

         if (from == typeof (ushort) && to == typeof(int))     return o => (int)(ushort)o;
         if (from == typeof (ushort) && to == typeof(uint))    return o => (uint)(ushort)o;
         if (from == typeof (ushort) && to == typeof(long))    return o => (long)(ushort)o;
         if (from == typeof (ushort) && to == typeof(ulong))   return o => (ulong)(ushort)o;
         if (from == typeof (ushort) && to == typeof(float))   return o => (float)(ushort)o;
         if (from == typeof (ushort) && to == typeof(double))  return o => (double)(ushort)o;
         if (from == typeof (ushort) && to == typeof(decimal)) return o => (decimal)(ushort)o;

         if (from == typeof (int) && to == typeof(long))       return o => (long)(int)o;
         if (from == typeof (int) && to == typeof(float))      return o => (float)(int)o;
         if (from == typeof (int) && to == typeof(double))     return o => (double)(int)o;
         if (from == typeof (int) && to == typeof(decimal))    return o => (decimal)(int)o;

         if (from == typeof (uint) && to == typeof(long))      return o => (long)(uint)o;
         if (from == typeof (uint) && to == typeof(ulong))     return o => (ulong)(uint)o;
         if (from == typeof (uint) && to == typeof(float))     return o => (float)(uint)o;
         if (from == typeof (uint) && to == typeof(double))    return o => (double)(uint)o;
         if (from == typeof (uint) && to == typeof(decimal))   return o => (decimal)(uint)o;

         if (from == typeof (long) && to == typeof(float))     return o => (float)(long)o;
         if (from == typeof (long) && to == typeof(double))    return o => (double)(long)o;
         if (from == typeof (long) && to == typeof(decimal))   return o => (decimal)(long)o;

         if (from == typeof (ulong) && to == typeof(float))    return o => (float)(ulong)o;
         if (from == typeof (ulong) && to == typeof(double))   return o => (double)(ulong)o;
         if (from == typeof (ulong) && to == typeof(decimal))  return o => (decimal)(ulong)o;

         if (from == typeof (char) && to == typeof(ushort))    return o => (ushort)(char)o;
         if (from == typeof (char) && to == typeof(int))       return o => (int)(char)o;
         if (from == typeof (char) && to == typeof(uint))      return o => (uint)(char)o;
         if (from == typeof (char) && to == typeof(long))      return o => (long)(char)o;
         if (from == typeof (char) && to == typeof(ulong))     return o => (ulong)(char)o;
         if (from == typeof (char) && to == typeof(float))     return o => (float)(char)o;
         if (from == typeof (char) && to == typeof(double))    return o => (double)(char)o;
         if (from == typeof (char) && to == typeof(decimal))   return o => (decimal)(char)o;

         if (from == typeof (float) && to == typeof(double))   return o => (double)(float)o;

         return null;
      }
      
      
      /// <summary>
      /// An int literal 0 converts to any enum type, giving the member whose underlying value is
      /// zero. isLiteral is checked before literal is unboxed.
      /// </summary>
      static Func<object,object> GetImplicitEnumerationConversion (Type from, Type to, bool isLiteral, object literal)
      {
         if (from == typeof (int) && isLiteral && (int)literal == 0 && to.IsEnum)
         {
            return o => Enum.ToObject(to, (int)o);
         }

         return null;
      }
      
      
      /// <summary>
      /// Conversions that keep the object's identity return the input unchanged. The null literal
      /// converts to any reference or Nullable&lt;T&gt; type, even when from is null.
      /// </summary>
      static Func<object,object> GetImplicitReferenceConversion (Type from, Type to, bool isLiteral, object literal)
      {
         if (from != null)
         {
            if (!from.IsValueType && to == typeof(object))
               return o => o;
            if (from.IsClass && to.IsClass && from.IsSubclassOf(to))
               return o => o;
            if (from.IsClass && to.IsInterface && from.GetInterfaces().Contains(to))
               return o => o;
            if (from.IsInterface && to.IsInterface && from.GetInterfaces().Contains(to))
               return o => o;
            if (from.IsArray && to.IsArray && from.GetArrayRank() == to.GetArrayRank() &&
                !from.GetElementType().IsValueType && !to.GetElementType().IsValueType)
            {
               var elementConversion = GetImplicitReferenceConversion(from.GetElementType(), to.GetElementType(), false, null);
               // The result is a new array of the target element type, so writes to it don't reach
               // the source.
               if (elementConversion != null) return o =>
               {
                  // Create resulting array
                  var array = (Array)o;

                  var lengths = new int[array.Rank];
                  var lowerBounds = new int[array.Rank];
                  for (var i = 0; i < array.Rank; i++)
                  {
                     lengths[i] = array.GetLength(i);
                     lowerBounds[i] = array.GetLowerBound(i);
                  }

                  var result = Array.CreateInstance(to.GetElementType(), lengths, lowerBounds);

                  // Copy the elements
                  var indices = (int[])lowerBounds.Clone();

                  for (var i = 0; i < array.Length; i++)
                  {
                     var value = array.GetValue(indices);
                     var converted = elementConversion(value);
                     result.SetValue(converted, indices);

                     // The indices advance like an odometer, with dimension 0 fastest. Lengths {2,
                     // 3} with bounds {0, 0} visit [0,0], [1,0], [0,1], [1,1], [0,2], [1,2].
                     for (var j = 0; j < indices.Length; j++)
                     {
                        indices[j]++;
                        if (indices[j] != lowerBounds[j] + lengths[j]) break;
                        indices[j] = lowerBounds[j];
                     }
                  }

                  // Return the final result
                  return result;
               };
            }
            if (from.IsArray && to == typeof(Array))
               return o => o;

            if (from.IsSubclassOf(typeof(Delegate)) && to == typeof(Delegate))
               return o => o;
         }

         if (isLiteral && literal == null && (!to.IsValueType || Nullable.GetUnderlyingType(to) != null))
            return o => o;

         return null;
      }
   }
}
