/*
 * Keeps functions grouped by name, and several functions sharing a name are held as overloads of
 * it. A static constructor gathers the defaults once. Each public static method declared on the
 * four library types becomes a method-backed function. Each listed function class is either
 * created once and shared, or, for aggregate types, remembered as a type. Every new instance then
 * registers the shared defaults and creates its own object of each aggregate type. Lookup by name
 * searches the stored set, while lookups on a type or an instance build functions from public
 * methods by reflection on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Expressions.FunctionLibraries;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class Functions : IEnvironmentFunctions
    {
        private static readonly IList<IEnvironmentFunction> DefaultFunctions;
        private static readonly IList<Type> DefaultAggregateFunctions;
        /// <summary>
        /// Maps each name to the functions registered under it, in the order they were added.
        /// </summary>
        private readonly IDictionary<string, List<IEnvironmentFunction>> _functions;

        /// <summary>
        /// Same case rule as the dictionary, applied when reflection lookups compare method names.
        /// </summary>
        private readonly StringComparison _comparison;

        static Functions()
        {
            DefaultFunctions = new List<IEnvironmentFunction>();
            DefaultAggregateFunctions = new List<Type>();

            LoadLibrary(typeof(ArrayFunctions), DefaultFunctions);
            LoadLibrary(typeof(DateTimeFunctions), DefaultFunctions);
            LoadLibrary(typeof(MathFunctions), DefaultFunctions);
            LoadLibrary(typeof(StringFunctions), DefaultFunctions);

            foreach (var type in new[]
            {
                typeof(AvgFunction),
                typeof(BestFunction),
                typeof(ConcatFunction),
                typeof(CountFunction),
                typeof(CountIfFunction),
                typeof(DefinedFunction),
                typeof(ForEachFunction),
                typeof(GetFieldFunction),
                typeof(IfNullFunction),
                typeof(IncludeFileFunction),
                typeof(MaxFunction),
                typeof(MinFunction),
                typeof(ModeFunction),
                typeof(SumFunction),
                typeof(SumIfFunction),
                typeof(ValueOrDefaultFunction)
            })
            {
                // Aggregate types are kept as types so that each instance creates its own objects.
                // The other functions are created here once and shared by every instance.
                if (typeof(IEnvironmentAggregateFunction).IsAssignableFrom(type))
                    DefaultAggregateFunctions.Add(type);
                else
                    DefaultFunctions.Add((IEnvironmentFunction) Activator.CreateInstance(type));
            }
        }

        public Functions() : this(true)
        { }

        public Functions(bool caseSensitive)
        {
            _functions = new Dictionary<string, List<IEnvironmentFunction>>(caseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase);
            _comparison = caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;

            foreach (var function in DefaultFunctions)
                Add(function);

            foreach (var aggType in DefaultAggregateFunctions)
                Add((IEnvironmentAggregateFunction)Activator.CreateInstance(aggType));
        }

        public static void LoadLibrary(Type libraryType, IList<IEnvironmentFunction> functions)
        {
            // DeclaredOnly limits this to methods written on the library type itself, so inherited
            // statics such as object's ReferenceEquals are left out.
            var methods = libraryType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
            foreach (var method in methods)
            {
                functions.Add(new ObjectFunction(null, method));
            }
        }

        #region Implementation of IEnvironmentFunctions

        public IEnvironmentFunction[] this[string name]
        {
            // Returns a copy of the overloads. An unknown name throws KeyNotFoundException from
            // the dictionary.
            get => _functions[name].ToArray();
        }

        public IEnvironmentFunction[] this[Type type, string name]
        {
            get
            {
                // Every public static method with that name becomes a function with no target; for
                // example, a type with two overloads of the name gives two entries. If none match,
                // KeyNotFoundException is thrown.
                var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => m.Name.Equals(name, _comparison))
                    .Select(m => new ObjectFunction(null, m)).Cast<IEnvironmentFunction>().ToArray();

                if (methods.Length == 0)
                    throw new KeyNotFoundException();

                return methods;
            }
        }

        public IEnvironmentFunction[] this[object instance, string name]
        {
            get
            {
                // Same as above but over public instance methods, each bound to the given
                // instance.
                var methods = instance.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name.Equals(name, _comparison))
                    .Select(m => new ObjectFunction(instance, m)).Cast<IEnvironmentFunction>().ToArray();

                if (methods.Length == 0)
                    throw new KeyNotFoundException();

                return methods;
            }
        }

        #endregion

        #region Implementation of IList<IEnvironmentFunction>

        public int IndexOf(IEnvironmentFunction item) => throw new NotImplementedException();

        public void Insert(int index, IEnvironmentFunction item) => throw new NotImplementedException();

        public void RemoveAt(int index) => throw new NotImplementedException();

        public IEnvironmentFunction this[int index]
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        #endregion

        #region Implementation of ICollection<IEnvironmentFunction>

        public void Add(IEnvironmentFunction item)
        {
            // The first function with a name creates that name's list, and later ones join it.
            // There is no check against adding the same function twice.
            if (!_functions.TryGetValue(item.Name, out var list))
            {
                list = new List<IEnvironmentFunction>();
                _functions.Add(item.Name, list);
            }

            list.Add(item);
        }

        public void Clear()
        {
            _functions.Clear();
        }

        public bool Contains(IEnvironmentFunction item)
        {
            if (!_functions.TryGetValue(item.Name, out var list))
                return false;

            // Uses the list's equality test, which is reference equality unless a function type
            // overrides Equals.
            return list.Contains(item);
        }

        public void CopyTo(IEnvironmentFunction[] array, int arrayIndex)
        {
            // Flattens the lists in dictionary order. The array must have room for Count items
            // from arrayIndex, or Array.Copy throws.
            var items = _functions.SelectMany(kvp => kvp.Value).ToArray();
            Array.Copy(items, 0, array, arrayIndex, items.Length);
        }

        /// <summary>
        /// Counts overloads, not names: two overloads of one name plus one other function gives 3.
        /// </summary>
        public int Count => _functions.Sum(kvp => kvp.Value.Count);
        public bool IsReadOnly => false;

        public bool Remove(IEnvironmentFunction item)
        {
            if (!_functions.TryGetValue(item.Name, out var list))
                return false;

            // Removing the last overload leaves an empty list under the name, so the name indexer
            // then returns an empty array instead of throwing.
            return list.Remove(item);
        }

        #endregion

        #region Implementation of IEnumerable<IEnvironmentFunction>

        public IEnumerator<IEnvironmentFunction> GetEnumerator()
        {
            return _functions.SelectMany(kvp => kvp.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion
    }
}
