/*
 * Picks one function from a set of overloads for a call's argument expressions, much as C#
 * overload resolution does. ResolveOverload first keeps only the candidates that IsApplicable
 * accepts. It then keeps a running best by comparing candidates in pairs with
 * CompareMethodOverload, and finally builds one converter per argument with
 * GetParameterConversions. Throughout, a leading IExpressionEnvironment parameter is not matched
 * to any argument, and in an IEnvironmentVariableParameterFunction the last parameter type absorbs
 * every remaining argument. A parameter typed as an IExpression kind is matched against the
 * argument's expression class, not its checked value type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using Vellavia.Utilities.Reflection;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	internal static class OverloadResolver
	{
		/// <summary>
		/// When nothing fits, this returns null and sets the converters to null. Otherwise it
		/// stores the supplied argument types on the winner, returns it, and outputs one converter
		/// per call slot, including the environment slot.
		/// </summary>
		internal static IEnvironmentFunction ResolveOverload(IEnvironmentFunction[] methods, IExpression source, IExpressions args, IExpressionEnvironment env, out Func<object, object>[] paramConverters, string ambiguousMessage)
		{
			methods = (from m in methods where IsApplicable(m, args, env) select m).ToArray();
			if (methods.Length == 0)
			{
				paramConverters = null;
				return null;
			}

			// More on method resolution and operator conversions
			// http://msdn.microsoft.com/en-us/library/ms364057(v=vs.80).aspx

			// Find the best match, and qualify the result:
			IEnvironmentFunction mostApplicable = methods[0];
			// Ambiguity is judged against the current best only: a tie sets the flag, and a later
			// strictly better candidate clears it. So if A and B tie and C then beats A, C wins
			// and no error is raised.
			bool ambiguousMatch = false;
			for (int i = 1; i < methods.Length; i++)
			{
				int comparison = CompareMethodOverload(methods[i], mostApplicable, args, env);
				if (comparison > 0)
				{
					mostApplicable = methods[i];
					ambiguousMatch = false;
				}
				else if (comparison == 0)
					ambiguousMatch = true;
			}

			if (ambiguousMatch)
				throw new ExpressionTypeException(source, ambiguousMessage + " is ambiguous with arguments of type " +
					string.Join(", ", args.Select(t =>
					{
						Type argType = t.CheckTypes(env);
						return argType == null ? "null" : argType.Name;
					}).ToArray()));

			Type[] suppliedTypes;
			string[] errors;
			paramConverters = GetParameterConversions(mostApplicable, args, env, out suppliedTypes, out errors);

			// Setting SuppliedTypes may reject the types; the exception is rethrown with the
			// call's source expression attached.
			try
			{
				mostApplicable.SuppliedTypes = suppliedTypes;
			}
			catch (ExpressionTypeException e)
			{
				throw new ExpressionTypeException(source, e.Message);
			}

			// A null converter marks an argument with no implicit conversion, and errors holds one
			// message for each such argument.
			if (paramConverters.Any(c => c == null))
				throw new ExpressionTypeException(source, "The best overloaded match for " + ambiguousMessage +
				                                          " has some invalid arguments. " + String.Join(" ", errors));

			return mostApplicable;
		}

		/// <summary>
		/// Checks the argument count first, then that each argument converts implicitly to its
		/// parameter type. Example: parameters (env, int, string) on a variable-parameter function
		/// called with four arguments give argCount 2; int covers argument 0 and string covers
		/// arguments 1 to 3.
		/// </summary>
		private static bool IsApplicable(IEnvironmentFunction function, IExpressions a, IExpressionEnvironment env)
		{
			int argCount = function.ParameterTypes.Length;
			bool hasAutoEnvArg = false;

			if (function.ParameterTypes.Length > 0 && function.ParameterTypes[0] == typeof(IExpressionEnvironment))
			{
				argCount--;
				hasAutoEnvArg = true;
			}

			if (argCount > a.Count)
				return false;

			// Extra arguments are allowed only when the last parameter repeats.
			if (argCount < a.Count && !(function is IEnvironmentVariableParameterFunction))
				return false;

			for (int i = (hasAutoEnvArg ? 1 : 0); i < function.ParameterTypes.Length; i++)
			{
				Type type = function.ParameterTypes[i];

				int startArg = i - (hasAutoEnvArg ? 1 : 0);
				int endArg = startArg;
				if (function is IEnvironmentVariableParameterFunction && i == function.ParameterTypes.Length - 1)
					endArg = a.Count - 1;

				for (int j = startArg; j <= endArg; j++)
				{
					var exp = a[j];
					Type argType;
					if (typeof(IExpression).IsAssignableFrom(type))
						argType = exp.GetType();
					else
						argType = exp.CheckTypes(env);
					ILiteralExpression literalExpression = exp as ILiteralExpression;

					if (ImplicitTypeConverter.GetImplicitConversion(argType, type, (literalExpression != null), (literalExpression == null ? null : literalExpression.Value)) == null)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Pairs each argument with its parameter, clamping the index to the last parameter so
		/// trailing variable arguments share its type. When the environment is injected, slot 0
		/// gets an identity converter, so converters sit one slot after their arguments while
		/// suppliedTypes does not.
		/// </summary>
		private static Func<object, object>[] GetParameterConversions(IEnvironmentFunction method, IExpressions args, IExpressionEnvironment env, out Type[] suppliedTypes, out string[] errors)
		{
			int argLength = args.Count;
			bool hasAutoEnvArg = false;

			if (method.ParameterTypes.Length > 0 && method.ParameterTypes[0] == typeof(IExpressionEnvironment))
			{
				hasAutoEnvArg = true;
				argLength++;
			}

			Func<object, object>[] conversions = new Func<object,object>[argLength];

			if (hasAutoEnvArg)
				conversions[0] = o => o;

			suppliedTypes = new Type[args.Count];

			List<string> myerrors = new List<string>();
			for (int i = 0; i < args.Count; i++)
			{
				int paramTypeArg = i + (hasAutoEnvArg ? 1 : 0);

				if (paramTypeArg >= method.ParameterTypes.Length)
					paramTypeArg = method.ParameterTypes.Length - 1;

				Type param = method.ParameterTypes[paramTypeArg];
				Type arg;
				if (typeof(IExpression).IsAssignableFrom(param))
					arg = args[i].GetType();
				else
					arg = args[i].CheckTypes(env);
				suppliedTypes[i] = arg;
				ILiteralExpression literalExpression = args[i] as ILiteralExpression;

				var conversion = ImplicitTypeConverter.GetImplicitConversion(arg, param, (literalExpression != null), (literalExpression == null ? null : literalExpression.Value));

				conversions[i + (hasAutoEnvArg ? 1 : 0)] = conversion;

				if (conversion == null)
					myerrors.Add(string.Format("Argument {0}: cannot convert from {1} to {2}", i + 1, arg.FullName, param.FullName));
			}

			errors = myerrors.ToArray();

			return conversions;
		}


		/// <summary>
		/// Compare 2 method overloads to determine which is the 'better' match for the parameter object types.
		/// </summary>
		/// <returns>1 = method in position 1 is a better match.  0 = equivalent.  -1 = method in position 1 is a worse match.</returns>
		private static int CompareMethodOverload(IEnvironmentFunction mp, IEnvironmentFunction mq, IExpressions a, IExpressionEnvironment env)
		{
			// Any argument whose mq parameter fits better makes mp worse at once (-1). Otherwise
			// mp is better (1) if at least one argument favours it, and equivalent (0) if none
			// does. A candidate whose parameters run out before the arguments loses to one that
			// still has a parameter at that position.
			bool betterCandidate = false;

			bool injectEnvA = mp.ParameterTypes.Length > 0 && mp.ParameterTypes[0] == typeof(IExpressionEnvironment);
			bool injectEnvB = mq.ParameterTypes.Length > 0 && mq.ParameterTypes[0] == typeof(IExpressionEnvironment);

			for (int i = 0; i < a.Count; i++)
			{
				// Assume that IEnvironmentVariableParameterFunction has variable parameters at the end.
				Type argp = GetParameterType(mp, i + (injectEnvA ? 1 : 0));
				Type argq = GetParameterType(mq, i + (injectEnvB ? 1 : 0));

				// If only A has a parameter for this arg, A is a better candidate
				if (argp != null && argq == null)
					return 1;

				// If only B has a parameter for this arg, B is a better candidate
				if (argp == null && argq != null)
					return -1;

				// If both argp and argq are null, return 0
				if (argp == null && argq == null)
					return 0;

				Type exptype1;
				if (typeof(IExpression).IsAssignableFrom(argp) || typeof(IExpression).IsAssignableFrom(argq))
					exptype1 = a[i].GetType();
				else
					exptype1 = a[i].CheckTypes(env);

				// A positive result counts in favour of mp's parameter type, a negative one in
				// favour of mq's.
				int conversion = ImplicitTypeConverter.CompareTypeConversion(exptype1, argp, argq);

				if (conversion < 0)
					return -1;

				if (conversion > 0)
					betterCandidate = true;
			}

			return (betterCandidate ? 1 : 0);
		}

		/// <summary>
		/// Past the end, a variable-parameter function repeats its last parameter type; any other
		/// function returns null, meaning it has no parameter there.
		/// </summary>
		private static Type GetParameterType(IEnvironmentFunction method, int index)
		{
			if (index < method.ParameterTypes.Length)
				return method.ParameterTypes[index];

			if (method is IEnvironmentVariableParameterFunction)
				return method.ParameterTypes[method.ParameterTypes.Length - 1];

			return null;
		}
	}
}
