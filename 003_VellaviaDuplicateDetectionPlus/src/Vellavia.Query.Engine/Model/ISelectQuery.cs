using System.Data;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface ISelectQuery : IQuery
	{
		/// <summary />
		bool Distinct { get; set; }

		/// <summary />
		int Limit { get; set; }

		/// <summary />
		int Skip { get; set; }

		/// <summary />
		IExpressions Fields { get; }

		/// <summary />
		IDataSource DataSource { get; set; }

		/// <summary />
		IExpression Filter { get; set; }

		/// <summary />
		ISorts Sorts { get; }

		/// <summary />
		IExpressions Groups { get; }

		/// <summary />
		ISelectQuery Union { get; set; }

		/// <summary />
		UnionMethod UnionMethod { get; set; }

		/// <summary />
		void AddParameters(IDbCommand command);
	}
}
