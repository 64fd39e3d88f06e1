using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface ICreateTable : IQuery
	{
		/// <summary />
		string TableName { get; set; }

		/// <summary />
		IColumnDefinitions Columns { get; }
	}
}
