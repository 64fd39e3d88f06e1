using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// UNION (distinct rows) or UNION ALL.
	/// </summary>
	[ComVisible(true)]
	public enum UnionMethod
	{
		/// <summary />
		Distinct,

		/// <summary />
		All
	}
}
