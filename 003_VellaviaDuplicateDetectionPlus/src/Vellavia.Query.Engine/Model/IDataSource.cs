using System;
using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// What a select query reads from: a table or a join.
	/// </summary>
	[ComVisible(true)]
	public interface IDataSource : ICloneable
	{
		/// <summary />
		string ToString(IQueryFormatter formatter);
	}
}
