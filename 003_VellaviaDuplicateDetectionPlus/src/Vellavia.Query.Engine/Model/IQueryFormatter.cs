using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Query.Engine.Model
{
	/// <summary>
	/// Writes queries in one database's SQL; as an <see cref="IExpressionFormatter"/> it writes their expressions.
	/// </summary>
	[ComVisible(true)]
	public interface IQueryFormatter : IExpressionFormatter
	{
		/// <summary />
		string Format(ISelectQuery query);

		/// <summary />
		string LastInsertField { get; }

		/// <summary />
		string Identity { get; }
	}
}
