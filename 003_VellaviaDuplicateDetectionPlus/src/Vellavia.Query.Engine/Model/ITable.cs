using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface ITable : IDataSource
	{
		/// <summary />
		string Name { get; set; }

		/// <summary />
		string Alias { get; set; }

		/// <summary />
		bool NoLock { get; set; }
	}
}
