using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IColumnValues : IList<IColumnValue>
	{
		/// <summary />
		string ToString(IExpressionFormatter formatter);
	}
}
