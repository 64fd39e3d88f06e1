using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// One key of an ORDER BY: an expression and its direction.
	/// </summary>
	[ComVisible(true)]
	public interface ISort : ICloneable
	{
		/// <summary />
		ListSortDirection Direction { get; set; }

		/// <summary />
		IExpression Expression { get; set; }
	}
}
