using System;
using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// A query of the query language, written out by its <see cref="Formatter"/> for one database's SQL.
	/// </summary>
	[ComVisible(true)]
	public interface IQuery : ICloneable
	{
		/// <summary />
		IQueryFormatter Formatter { get; set; }
	}
}
