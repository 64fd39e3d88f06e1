using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IUpdate : IQuery
	{
		/// <summary />
		string TableName { get; set; }

		/// <summary />
		IColumnValues Values { get; }

		/// <summary />
		IExpression Filter { get; set; }
	}
}
