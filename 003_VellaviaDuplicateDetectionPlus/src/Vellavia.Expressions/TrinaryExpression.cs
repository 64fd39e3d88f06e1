/*
 * An inline if: Test is converted to bool and picks TrueResult or FalseResult. CheckTypes works
 * out the result type and stores three converters in fields. Evaluate reruns CheckTypes each time
 * before using them, so the converters match the current children.
 */
using System.Runtime.InteropServices;
using System;
using Vellavia.Utilities.Reflection;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary>
    /// Represents an inline if conditional
	/// </summary>
	[ComVisible(true)]
	public class TrinaryExpression : Expression, ITrinaryExpression
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public TrinaryExpression()
		{ }

		/// <summary>
		/// Constructor
		/// </summary>
		public TrinaryExpression(IExpression test, IExpression trueResult, IExpression falseResult)
			: base(new IExpression[] { test, trueResult, falseResult })
		{ }

		/// <summary>
		/// These are set by CheckTypes, and are identity functions where no conversion is needed.
		/// </summary>
		private Func<object, object> _testConversion;
		private Func<object, object> _trueConversion;
		private Func<object, object> _falseConversion;

		public override Type CheckTypes(IExpressionEnvironment env)
		{
			Type testType = Test.CheckTypes(env);

			ILiteralExpression literalExpression = Test as ILiteralExpression;
			// Test must convert implicitly to bool; otherwise a type error names its type.
			_testConversion = ImplicitTypeConverter.GetImplicitConversion(testType, typeof(bool), (literalExpression != null), (literalExpression == null ? null : literalExpression.Value));

			if (_testConversion == null)
				throw new ExpressionTypeException(this, "Cannot implicitly convert type '" + testType.FullName + "' to 'bool'");

			Type tType = TrueResult.CheckTypes(env);
			Type fType = FalseResult.CheckTypes(env);

			Type resultType;

			// When the branch types differ, exactly one direction must convert implicitly, and the
			// branch that converts takes the other's type. Example: with int and long, if only int
			// converts to long, the result is long. Conversions both ways, or in neither
			// direction, are rejected.
			if (tType == fType)
			{
				resultType = tType;
				_trueConversion = o=>o;
				_falseConversion = o => o;
			}
			else
			{
				ILiteralExpression tLiteralExpression = TrueResult as ILiteralExpression;
				ILiteralExpression fLiteralExpression = FalseResult as ILiteralExpression;

				_trueConversion = ImplicitTypeConverter.GetImplicitConversion(tType, fType, (tLiteralExpression != null), (tLiteralExpression == null ? null : tLiteralExpression.Value));
				_falseConversion = ImplicitTypeConverter.GetImplicitConversion(fType, tType, (fLiteralExpression != null), (fLiteralExpression == null ? null : fLiteralExpression.Value));

				if (_trueConversion != null && _falseConversion == null)
				{
					resultType = fType;
					_falseConversion = o=>o;
				}
				else if (_trueConversion == null && _falseConversion != null)
				{
					resultType = tType;
					_trueConversion = o => o;
				}
				else
					throw new ExpressionTypeException(this, string.Format("Type of conditional expression cannot be determined because there is no implicit conversion between '{0}' and '{1}'", tType.FullName, fType.FullName));
			}

			return resultType;
		}

		/// <summary>
		/// Evaluates the expression and returns the result
		/// </summary>
		public override object Evaluate(IExpressionEnvironment env)
		{
			CheckTypes(env);
			// Only the chosen branch is evaluated, and its value goes through that branch's
			// converter so either branch yields the result type.
			return ((bool)_testConversion(Test.Evaluate(env)) ? _trueConversion(TrueResult.Evaluate(env)) : _falseConversion(FalseResult.Evaluate(env)));
		}

		/// <summary>
		/// Gets or sets the test for the inline if
		/// </summary>
		public IExpression Test { get { return Children[0]; } set { Children[0] = value; } }

		/// <summary>
		/// Gets or sets the true result of the inline if
		/// </summary>
		public IExpression TrueResult { get { return Children[1]; } set { Children[1] = value; } }

		/// <summary>
		/// Gets or sets the false result of the inline if
		/// </summary>
		public IExpression FalseResult { get { return Children[2]; } set { Children[2] = value; } }
	}
}
