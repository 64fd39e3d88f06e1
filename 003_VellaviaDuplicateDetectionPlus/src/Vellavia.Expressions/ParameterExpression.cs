using Vellavia.Expressions.Model;
using System;
using System.Runtime.InteropServices;

namespace Vellavia.Expressions
{
	/// <summary>
	/// Represents a parameter expression
	/// </summary>
	[ComVisible(true)]
	public class ParameterExpression : Expression, IParameterExpression
	{
		/// <summary>
		/// Default constructor for XmlSerializer
		/// </summary>
		public ParameterExpression() : this("?") { }

		/// <summary>
		/// Construct a named parameter with no known value
		/// </summary>
		public ParameterExpression(string parameterName) : this(parameterName, DBNull.Value)
		{
			this.ParameterName = parameterName;
		}

		/// <summary>
		/// Construct where the parameter has a known value
		/// </summary>
		public ParameterExpression(string parameterName, object value)
		{
			this.ParameterName = parameterName;
			this.Value = value;
		}

		public string ParameterName
		{
			get; set;
		}

		public object Value { get; set; }

		/// <summary>
		/// Returns the data type of the expression
		/// </summary>
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			// The type comes from the current value, so a parameter built without a value reports
			// DBNull, and the type follows any later change to Value.
			return Value.GetType();
		}

		/// <summary>
		/// Evaluates the expression and returns the result
		/// </summary>
		public override object Evaluate(IExpressionEnvironment env)
		{
			return Value;
		}

		/// <summary>
		/// Returns the expression as a string
		/// </summary>
		public override string ToString()
		{
			// Only the name is printed, never the value.
			return ParameterName;
		}

		/// <summary>
		/// Clone the expression
		/// </summary>
		/// <returns>A copy of the expression</returns>
		public override object Clone()
		{
			var clone = (ParameterExpression)base.Clone();

			clone.ParameterName = ParameterName;
			clone.Value = Value;
			return clone;
		}
	}
}
