using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IInsert : IQuery
	{
		/// <summary />
		string TableName { get; set; }

		/// <summary />
		string[] Columns { get; set; }

		/// <summary />
		IExpressions Values { get; }
	}
}
