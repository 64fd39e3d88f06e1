using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// A column = value of an UPDATE.
	/// </summary>
	[ComVisible(true)]
	public interface IColumnValue : ICloneable
	{
		/// <summary />
		string ColumnName { get; set; }

		/// <summary />
		IExpression Value { get; set; }

		/// <summary />
		string ToString(IExpressionFormatter formatter);
	}
}
