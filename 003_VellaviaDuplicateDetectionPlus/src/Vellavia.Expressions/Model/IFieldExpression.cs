using System.Runtime.InteropServices;

namespace Vellavia.Expressions.Model
{
	/// <summary />
	[ComVisible(true)]
	public interface IFieldExpression : IMemberAccessExpression
	{
		/// <summary />
		string FieldName { get; set; }
	}
}
