using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IDelete : IQuery
	{
		/// <summary />
		string TableName { get; set; }

		/// <summary />
		IExpression Filter { get; set; }
	}
}
