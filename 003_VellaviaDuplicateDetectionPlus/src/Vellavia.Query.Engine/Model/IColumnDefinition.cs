using System;
using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// A column of a CREATE TABLE.
	/// </summary>
	[ComVisible(true)]
	public interface IColumnDefinition : ICloneable
	{
		/// <summary />
		string ColumnName { get; set; }

		/// <summary />
		string DataType { get; set; }

		/// <summary />
		bool PrimaryKey { get; set; }

		/// <summary />
		bool Identity { get; set; }

		/// <summary />
		bool Nullable { get; set; }

		/// <summary />
		ICreateTable CreateTable { get; set; }
	}
}
