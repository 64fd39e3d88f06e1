/*
 * Describes one column of an in-memory table by name, CLR type and optional source definition, and
 * translates between SQL type names and CLR types in both directions. The constructors all chain
 * to the four-argument one, and those given a definition derive the CLR type from its DataType
 * string through GetType.
 */
using System;

namespace Vellavia.Query.Engine.InMemoryDatabase
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Column
	{
		public Column(string name, Type type) : this(null, name, type) { }

		public Column(Model.IColumnDefinition col) : this(col, col.ColumnName) { }

		public Column(Model.IColumnDefinition col, string name) : this(col, name, GetType(col.DataType)) { }

		public Column(Model.IColumnDefinition col, string name, Type type)
		{
			Definition = col;
			Name = name;
			Type = type;
		}

		public Model.IColumnDefinition Definition { get; set; }

		public string Name { get; set; }

		public Type Type { get; set; }

		/// <summary>
		/// The length suffix and surrounding spaces are stripped and the match ignores case, so
		/// "NVARCHAR(50) " becomes "NVARCHAR", then "nvarchar", which maps to string. An empty name
		/// also maps to string, and any name not listed throws ArgumentOutOfRangeException.
		/// </summary>
		public static Type GetType(string dbTypeName)
		{
			var idx = dbTypeName.IndexOf('(');
			if (idx != -1)
			{
				// Remove (N) bit from end
				dbTypeName = dbTypeName.Substring(0, idx);
			}

			dbTypeName = dbTypeName.Trim();

			switch (dbTypeName.ToLower())
			{
				case "bit": return typeof(bool);
				case "int":
				case "integer": return typeof(int);
				case "decimal":
				case "numeric":
				case "float":
				case "double": return typeof(double);
				case "datetime": return typeof(DateTime);
				case "uniqueidentifier": return typeof(Guid);
				case "varchar":
				case "nvarchar":
				case "char":
				case "nchar":
				case "": return typeof(string);
				case "bigint": return typeof(long);
				default: throw new ArgumentOutOfRangeException(nameof(dbTypeName), "Unsupported type name " + dbTypeName);
			}
		}

		/// <summary>
		/// This is not an exact inverse of GetType: double always comes back as "decimal" and
		/// string as "nvarchar" with no length.
		/// </summary>
		public static string GetDbType(Type type)
		{
			if (type == typeof(bool))
			{
				return "bit";
			}

			if (type == typeof(int))
			{
				return "int";
			}

			if (type == typeof(double))
			{
				return "decimal";
			}

			if (type == typeof(DateTime))
			{
				return "datetime";
			}

			if (type == typeof(Guid))
			{
				return "uniqueidentifier";
			}

			if (type == typeof(string))
			{
				return "nvarchar";
			}

			if (type == typeof(long))
			{
				return "bigint";
			}

			throw new ArgumentOutOfRangeException(nameof(type), $"Unsupported type {type}");
		}
	}
}
