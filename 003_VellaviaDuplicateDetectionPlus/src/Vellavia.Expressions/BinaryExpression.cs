using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary>
	/// Base class for expressions that take two operands (eg <see cref="AddExpression"/> and <see cref="DivideExpression"/> ).
	/// </summary>
	/// <remarks>
	/// This class also implements <see cref="IBinaryExpression"/> so it can be used to operate on two arbitrary <see cref="IExpression"/> objects.
	/// </remarks>
	[ComVisible(true)]
	public abstract class BinaryExpression: 
		Expression,
		IBinaryExpression
	{
		/// <summary>
		/// Shared by all instances so reflection runs once per method or type and name.
		/// </summary>
		private static readonly Dictionary<MethodInfo, IEnvironmentFunction> FunctionCache = new Dictionary<MethodInfo, IEnvironmentFunction>();
		private static readonly Dictionary<string, IEnvironmentFunction[]> MethodCache = new Dictionary<string, IEnvironmentFunction[]>();
		
		private IEnvironmentFunction _method;
		private Func<object, object>[] _paramConverters;

		/// <summary />
		protected abstract string Operator { get; }

		/// <summary />
		protected abstract string OperatorMethod { get; }
		/// <summary />
		protected BinaryExpression() { }

		/// <summary />
		protected BinaryExpression(IExpression lhs, IExpression rhs) :
			base (lhs, rhs)
		{
		}

		/// <summary>
		/// The expression for the right hand side of the expression.
		/// </summary>
		public IExpression RHS
		{
			get
			{
				return Children[1];
			}

			set
			{
				Children[1] = value;
			}
		}
	
		/// <summary>
		/// The expression for the left hand side of the expression.
		/// </summary>
		public IExpression LHS
		{
			get
			{
				return Children[0];
			}

			set
			{
				Children[0] = value;
			}
		}

		/// <summary>
		/// Test whether the left hand side evaluation result alone determines the result of the expression. 
		/// </summary>
		/// <param name="lhs">The value of the left hand side operand.</param>
		/// <param name="result">If this method returns true, the value that should be used as the result of the expression.</param>
		/// <returns>True if the value of the left hand side operand alone determines the result of the expression, otherwise
		/// false.</returns>
		/// <remarks>
		/// By default this method returns false. It only needs to be overridden for operations such as 'AND' and 'OR' which are,
		/// for example 'false' when the left hand side is 'false' regardless of the value of the right hand side.
		/// </remarks>
		public virtual bool ShortcutEvaluation(object lhs, out object result)
		{
			result = null;
			return false;
		}

		/// <summary />
		public virtual bool EvaluateWithLHSNull(object rhs, Type lhsType, Type rhsType, out object result)
		{
			result = null;
			return lhsType.IsValueType;
		}

		/// <summary />
		public virtual bool EvaluateWithRHSNull(object lhs, Type lhsType, Type rhsType, out object result)
		{
			result = null;
			return rhsType.IsValueType;
		}

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			var children = Children;
			var lhsType = LHS.CheckTypes(env);
			var rhsType = RHS.CheckTypes(env);

			if (lhsType == null && rhsType != null && !rhsType.IsValueType)
			{
				lhsType = rhsType;
				children = new Expressions { RHS, RHS };
			}

			if (rhsType == null && lhsType != null && !lhsType.IsValueType)
			{
				rhsType = lhsType;
				children = new Expressions { LHS, LHS };
			}

			// Falls back to object with a placeholder operand when the other side is a value type
			// or also untyped.
			if (lhsType == null)
			{
				lhsType = typeof(object);
				children = new Expressions { new ParameterExpression("", new object()), RHS };
			}

			if (rhsType == null)
			{
				rhsType = typeof(object);
				children = new Expressions { LHS, new ParameterExpression("", new object()) };
			}

			// Resolved once per instance. Later calls, even with a different environment, reuse
			// the first overload and converters.
			if (_method == null)
			{
				var methodCandidates = new List<IEnvironmentFunction>();
				// Candidates are this expression type's static Invoke methods, then the operator
				// method on each operand type. The right-hand type is searched only when it
				// differs, so no overload is listed twice.
				methodCandidates.AddRange(GetFunctions(GetType(), "Invoke"));

				if (OperatorMethod != null)
				{
					methodCandidates.AddRange(GetFunctions(lhsType, OperatorMethod));

					if (lhsType != rhsType)
						methodCandidates.AddRange(GetFunctions(rhsType, OperatorMethod));
				}

				_method = OverloadResolver.ResolveOverload(methodCandidates.ToArray(),
					this,
					children,
					env,
					out _paramConverters,
					"'" + Operator + "'");
			}

			if (_method == null)
			{
				throw new ExpressionTypeException(this, "'" + Operator + "' is not defined for types '" + lhsType.Name + "' and '" + rhsType.Name + "'");
			}

			return _method.ReturnType;
		}

		private IEnumerable<IEnvironmentFunction> GetFunctions(Type type, string name)
		{
			// Key is the type's full name and the method name, e.g. System.Decimal with
			// op_Addition gives "System.Decimal.op_Addition".
			var key = type.FullName + "." + name;

			IEnvironmentFunction[] result;

			if (!MethodCache.TryGetValue(key, out result))
			{
				// FlattenHierarchy also picks up public static methods declared on base types.
				result = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
					.Where(m => m.Name == name)
					.Select(GetObjectFunction)
					.ToArray();

				MethodCache[key] = result;
			}

			return result;
		}

		private IEnvironmentFunction GetObjectFunction(MethodInfo m)
		{
			IEnvironmentFunction result;
			
			if (!FunctionCache.TryGetValue(m, out result))
			{
				// Null target because only static methods are collected.
				result = new ObjectFunction(null, m);
				FunctionCache[m] = result;
			}
			
			return result;
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			if (_method == null)
				CheckTypes(env);

			var lhs = LHS.Evaluate(env);
			lhs = _paramConverters[0](lhs);
			object result;

			// Checked before the right-hand side is evaluated, so a deciding left value skips that
			// evaluation entirely.
			if (ShortcutEvaluation(lhs, out result))
				return result;

			var rhs = RHS.Evaluate(env);
			rhs = _paramConverters[1](rhs);

			// By default a null operand yields null only when the resolved parameter is a value
			// type. Otherwise the method receives the null.
			if (lhs == null && EvaluateWithLHSNull(rhs, _method.ParameterTypes[0], _method.ParameterTypes[1], out result))
				return result;

			if (rhs == null && EvaluateWithRHSNull(lhs, _method.ParameterTypes[0], _method.ParameterTypes[1], out result))
				return result;

			return _method.Evaluate(lhs, rhs);
		}

		private bool RequiredParentheses(IExpression expression)
		{
			// A child of the same expression type, a literal, field, parameter or explicit
			// parentheses prints bare. Anything else is wrapped.
			if (expression.GetType() == GetType())
				return false;

			if (expression is ILiteralExpression)
				return false;

			if (expression is IFieldExpression)
				return false;

			if (expression is IParameterExpression)
				return false;

			if (expression is IParenthesesExpression)
				return false;

			return true;
		}

		/// <summary />
		public override string ToString()
		{
			var lhs = LHS.ToString();
			var rhs = RHS.ToString();

			if (RequiredParentheses(LHS))
				lhs = "(" + lhs + ")";

			if (RequiredParentheses(RHS))
				rhs = "(" + rhs + ")";

			return lhs + " " + Operator + " " + rhs;
		}

		/// <summary />
		public override string ToString(IExpressionFormatter formatter)
		{
			if (formatter != null && formatter.Handles(GetType()))
				return formatter.Format(this);

			var lhs = LHS.ToString(formatter);
			var rhs = RHS.ToString(formatter);

			if (RequiredParentheses(LHS))
				lhs = "(" + lhs + ")";

			if (RequiredParentheses(RHS))
				rhs = "(" + rhs + ")";

			return lhs + " " + Operator + " " + rhs;
		}
	}
}
