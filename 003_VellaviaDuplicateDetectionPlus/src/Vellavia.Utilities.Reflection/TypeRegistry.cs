/*
 * Maps short names to concrete implementations of T, so they can be created by name and configured
 * from a settings string. The static constructor registers each non-abstract class in T's assembly
 * that is assignable to T and carries a DescriptionAttribute, using the description as its name.
 * LoadAssembly can register further assemblies later. Settings text is parsed into pairs,
 * converted with TypeConverter and written to matching properties. GetSettings writes the same
 * escaped format back out.
 */
namespace Vellavia.Utilities.Reflection
{
	#region Using Directives

	using System;
	using System.Text;
	using System.Linq;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using System.Reflection;

	#endregion Using Directives

	[ComVisible(true)]
	public static class TypeRegistry<T>
	{
		#region Fields

		/// <summary>
		/// Lookup by name ignores case. The reverse map is keyed by the exact Type, and
		/// LoadAssembly fills both maps together.
		/// </summary>
		private static readonly IDictionary<string, Type> Types;
		private static readonly IDictionary<Type, string> Names;

		#endregion Fields

		#region Constructors

		static TypeRegistry()
		{
			Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
			Names = new Dictionary<Type, string>();
			LoadAssembly(typeof(T).Assembly);
		}

		#endregion Constructors

		#region Public methods

		public static void LoadAssembly(Assembly assembly)
		{
			foreach (var t in assembly.GetTypes())
			{
				if (!typeof(T).IsAssignableFrom(t) ||
					t.IsInterface || t.IsAbstract) continue;

				var att = (DescriptionAttribute)Attribute.GetCustomAttribute(t, typeof(DescriptionAttribute), false);
				if (att != null)
				{
					// Add throws ArgumentException on a repeated description or an already
					// registered type, so duplicate descriptions or loading the same assembly
					// twice fail.
					Types.Add(att.Description, t);
					Names.Add(t, att.Description);
				}
			}
		}

		public static string GetName(T obj)
		{
			// Throws KeyNotFoundException when the object's runtime type is not registered.
			return Names[obj.GetType()];
		}

		public static bool ContainsType(string name)
		{
			return Types.ContainsKey(name);
		}

		public static string[] GetAvailableNames()
		{
			return Types.Keys.ToArray();
		}

		public static T CreateInstance(string name, params object[] args)
		{
			// An empty name yields default(T), which is null for a reference T. An unknown name
			// throws, and args must match a constructor of the registered type.
			if (string.IsNullOrEmpty(name)) return default(T);
			if (! Types.ContainsKey(name))
				throw new ArgumentOutOfRangeException("name", "Unknown " + typeof(T).Name + " type '" + name + "'");
			return (T)Activator.CreateInstance(Types[name], args); 
		}

        public static T CreateInstanceWithSettings(string name, string settings)
        {
            var obj = CreateInstance(name);
            ApplySettings(obj, settings);
            return obj;
        }

        public static T CreateInstanceWithSettings(string name, IDictionary<string, string> settings)
        {
            var obj = CreateInstance(name);
            ApplySettings(obj, settings);
            return obj;
        }

		public static void ApplySettings(T obj, string settings)
		{
			if (string.IsNullOrEmpty(settings)) return;

			var settingsList = ParseSettings(settings);
			ApplySettings(obj, settingsList);
		}

		public static void ApplySettings(T obj, IEnumerable<KeyValuePair<string, string>> settingsList)
		{
			var type = obj.GetType();

			foreach (var kvp in settingsList)
			{
				// The exact-case property is tried first, then a case-insensitive public instance
				// property. Unknown or read-only properties are skipped silently.
				var pi = type.GetProperty(kvp.Key);
				if (pi == null) pi = type.GetProperty(kvp.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (pi == null || !pi.CanWrite) continue;
				var value = TypeConverter.ChangeType(kvp.Value, pi.PropertyType);
				FastPropertyAccessor.GetPropertyAccessor(pi).SetValue(obj, value);
			}
		}

		public static IEnumerable<KeyValuePair<string, string>> ParseSettings(string settings)
		{
			var result = new Dictionary<string, string>();

			var isEscaped = false;
			var propertyValue = new StringBuilder();
			var propertyName = new StringBuilder();
			var current = propertyName;

			// Characters go to the name until the first =, then to the value, so any later = signs
			// stay in the value. A backslash escapes the next character, and \r, \n and \t are
			// decoded. An unescaped ; ends the pair. For example, Name=a\;b;Size=3 gives Name ->
			// "a;b" and Size -> "3".
			foreach (var c in settings)
			{
				if (isEscaped)
				{
					if (c == 'r') current.Append('\r');
					else if (c == 'n') current.Append('\n');
					else if (c == 't') current.Append('\t');
					else current.Append(c);
					isEscaped = false;
					continue;
				}

				if (c == '\\')
				{
					isEscaped = true;
					continue;
				}

				if (c == ';')
				{
					// A repeated name overwrites the earlier value, so the last one wins.
					result[propertyName.ToString()] = propertyValue.ToString();
					propertyName = new StringBuilder();
					propertyValue = new StringBuilder();
					current = propertyName;
					continue;
				}

				if (c == '=' && current == propertyName)
				{
					current = propertyValue;
					continue;
				}

				current.Append(c);
			}

			result[propertyName.ToString()] = propertyValue.ToString();
			// Drops the empty-named pair left by empty input, a trailing ; or an entry with no
			// name.
			result.Remove("");
			return result;
		}

		public static string GetSettings(T obj, Predicate<string> includeProperty)
		{
			var settings = new Dictionary<string, string>();
			foreach (PropertyInfo p in obj.GetType().GetProperties())
			{
				if (p.CanRead && p.CanWrite && includeProperty(p.Name))
				{
					var value = p.GetValue(obj, null);
					// A null value becomes empty text.
					settings.Add(p.Name, (value ?? "").ToString());
				}
			}

			return GetSettings(settings);
		}

		public static string GetSettings(IEnumerable<KeyValuePair<string, string>> settings)
		{
			StringBuilder result = new StringBuilder("");
			foreach (var pair in settings)
			{
				if (result.Length > 0) result.Append(";");
				result.Append(pair.Key);
				result.Append("=");
				// The backslash is escaped first so that the escapes added after it are not
				// doubled. These are exactly the escapes ParseSettings undoes. Names are written
				// unescaped.
				var value = (pair.Value ?? "")
					.Replace("\\", "\\\\")
					.Replace(";", "\\;")
					.Replace("\r", "\\r")
					.Replace("\n", "\\n")
					.Replace("\t", "\\t");
				result.Append(value);
			}
			return result.ToString();
		}

		#endregion Public methods
	}
}
