using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IJoin : IDataSource
	{
		/// <summary />
		IDataSource Left { get; set; }

		/// <summary />
		IDataSource Right { get; set; }

		/// <summary />
		JoinMethod JoinMethod { get; set; }

		/// <summary />
		IExpression JoinKey { get; set; }
	}
}
