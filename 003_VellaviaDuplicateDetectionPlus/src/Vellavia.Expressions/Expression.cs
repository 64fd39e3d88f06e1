using System;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Expressions
{
	/// <summary>
	/// Base class for model expression objects.
	/// </summary>
	[ComVisible(true)]
	public abstract class Expression: 
		IExpression
	{
		/// <summary>
		/// Check the types used by the expression with the given environment. This will throw an 
		/// <see cref="ExpressionTypeException"/> if there are any problems such as function arguments
		/// with the wrong type or missing parameters or fields.
		/// </summary>
		/// <returns>The type of the result returned by the expression (if successfully evaluated).</returns>
		public abstract Type CheckTypes(IExpressionEnvironment env);

		/// <summary>
		/// Attempt to completely evaluate the expression with the given environment. 
		/// </summary>
		public abstract object Evaluate(IExpressionEnvironment env);
		
		/// <summary>
		/// Construct a default expression.
		/// </summary>
		protected Expression()
		{
			// The collection is created here so that the params constructor and Clone can add to
			// it before derived constructors run.
			Children = new Expressions();
		}

		/// <summary>
		/// Construct an expression with the given child expressions.
		/// </summary>
		protected Expression(params IExpression[] children) :
			this()
		{
			// A null array throws here. Null entries are stored as they are, and Clone keeps them.
			foreach (var expression in children)
				Children.Add(expression);
		}

		/// <summary>
		/// A collection of the child expressions for this expression.
		/// </summary>
		public IExpressions Children { get;  }

		/// <summary>
		/// Returns a string representation of the expression using the given formatter.
		/// </summary>
		public virtual string ToString(IExpressionFormatter formatter)
		{
			// A formatter is used only if it claims the runtime type. Otherwise the subclass
			// ToString override applies.
			if (formatter != null && formatter.Handles(GetType()))
				return formatter.Format(this);

			return ToString();
		}
	
		/// <summary>
		/// The first line of source where the expression was found.
		/// </summary>
		public int StartLineIndex { get; set; }

		/// <summary>
		/// The first character of source where the expression was found.
		/// </summary>
		public int StartCharIndex { get; set; }

		/// <summary>
		/// The last line of source where the expression was found.
		/// </summary>
		public int EndLineIndex { get; set; }

		/// <summary>
		/// The last character of source where the expression was found.
		/// </summary>
		public int EndCharIndex { get; set; }

		/// <summary />
		public virtual object Clone()
		{
			// Every concrete subclass needs a public parameterless constructor. Its body runs
			// first, so subclass Clone overrides must overwrite any defaults it sets.
			var result = (IExpression) FastConstructor.CreateInstance(GetType());
			result.StartLineIndex = StartLineIndex;
			result.StartCharIndex = StartCharIndex;
			result.EndLineIndex = EndLineIndex;
			result.EndCharIndex = EndCharIndex;

			// Children are cloned recursively, so the copy shares no child nodes with the
			// original. Null slots are preserved so child positions stay aligned.
			foreach (var expression in Children)
				result.Children.Add(expression == null ? null : (IExpression)expression.Clone());

			return result;
		}
	}
}
