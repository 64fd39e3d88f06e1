using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IExpressions : IList<IExpression>
	{
	}
}
