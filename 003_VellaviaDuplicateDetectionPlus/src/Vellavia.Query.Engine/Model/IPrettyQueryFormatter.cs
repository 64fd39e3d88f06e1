using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// A query formatter that can lay a query out over several lines.
	/// </summary>
	[ComVisible(true)]
	public interface IPrettyQueryFormatter : IQueryFormatter
	{
		/// <summary />
		bool Pretty { get; set; }
	}
}
