using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface ISorts : IList<ISort>
	{
	}
}
