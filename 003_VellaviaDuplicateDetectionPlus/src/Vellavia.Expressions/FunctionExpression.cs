using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    /// <summary>
    /// A function.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FunctionExpression : Expression, Model.IFunctionExpression
    {
        /// <summary>
        /// Holds the state an aggregate function reached on this node's last successful evaluation,
        /// so repeated Evaluate calls on the same node accumulate. Null means the next call starts
        /// from Reset.
        /// </summary>
        object _aggregateState;

        /// <summary>
        /// Creates a new instance of the <see cref="FunctionExpression"/> class.
        /// </summary>
        public FunctionExpression() { }

        /// <summary>
        /// Creates a new instance of the <see cref="FunctionExpression"/> class.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="parameters">The array of parameters of the function.</param>
        public FunctionExpression(string functionName, params Model.IExpression[] parameters)
            : base(parameters)
        {
            FunctionName = functionName;
        }

        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// The lookup key is the type when given, else the instance, else the name alone, so a
        /// non-null type wins over an instance. paramConverters gets the converters chosen by
        /// overload resolution.
        /// </summary>
        IEnvironmentFunction GetFunction(Type type, object instance, Model.IExpressionEnvironment env, out Func<object, object>[] paramConverters)
        {
            IEnvironmentFunction[] funcs;

            try
            {
                if (type != null)
                    funcs = env.Functions[type, FunctionName];
                else if (instance != null)
                    funcs = env.Functions[instance, FunctionName];
                else
                    funcs = env.Functions[FunctionName];
            }
            catch (KeyNotFoundException)
            {
                // A name the indexer does not know ends up the same as a null result: both raise
                // the "not defined" error below.
                funcs = null;
            }

            if (funcs == null)
            {
                throw new ExpressionTypeException(this, "Function '" + FunctionName + "' is not defined");
            }

            // The prefix is passed through so that errors raised during resolution name this
            // function.
            var result = OverloadResolver.ResolveOverload(funcs, this, Children, env, out paramConverters, "Function '" + FunctionName + "'");

            if (result == null)
            {
                // Each argument is listed by its checked type name, and a child whose check
                // returns null shows as "null". For example, f(1, x) could report "arguments of
                // type Int32, null".
                throw new ExpressionTypeException(this, "Function '" + FunctionName + "' is not defined for arguments of type " + string.Join(", ", Children.Select(arg => arg.CheckTypes(env)?.Name ?? "null").ToArray()));
            }

            return result;
        }

        /// <summary>
        /// Checks the type of this expression, using the specifies environment.
        /// </summary>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression.</returns>
        public override Type CheckTypes(IExpressionEnvironment env)
        {
            Func<object, object>[] paramConverters;
            // Only the return type is needed here, so the converters are discarded.
            var function = GetFunction(null, null, env, out paramConverters);

            return function.ReturnType;
        }

        /// <summary>
        /// Checks the type of this expression using the specified environment and parent instance type.
        /// </summary>
        /// <param name="instanceType">The type of the instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression or null if unknown.</returns>
        public Type CheckTypes(Type instanceType, Model.IExpressionEnvironment env)
        {
            Func<object, object>[] paramConverters;
            var function = GetFunction(instanceType, null, env, out paramConverters);
            return function.ReturnType;
        }

        /// <summary>
        /// Checks the type of this expression using the specified environment and parent instance.
        /// </summary>
        /// <param name="instance">The instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to check the expression's type.</param>
        /// <returns>The type of the expression or null if unknown.</returns>
        public Type CheckTypes(object instance, Model.IExpressionEnvironment env)
        {
            Func<object, object>[] paramConverters;
            var function = GetFunction(null, instance, env, out paramConverters);
            return function.ReturnType;
        }

        /// <summary>
        /// Evaluates the expression using the provided environment.
        /// </summary>
        /// <param name="env">The environment for which to evaluate the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public override object Evaluate(IExpressionEnvironment env)
        {
            return Evaluate(null, env);
        }

        /// <summary>
        /// Evaluates the expression using the provided parent instance and environment.
        /// </summary>
        /// <param name="instance">The instance upon which this expression is being evaluated.</param>
        /// <param name="env">The environment for which to evaluate the expression.</param>
        /// <returns>The evaluated expression.</returns>
        public object Evaluate(object instance, IExpressionEnvironment env)
        {
            Func<object, object>[] converters;
            IEnvironmentFunction func = GetFunction(null, instance, env, out converters);

            var parameterTypes = func.ParameterTypes;
            // A leading IExpressionEnvironment parameter is filled with env, not by a child, so n
            // counts only the parameters that children supply.
            var hasEnvironmentArgument = parameterTypes.Length > 0 && parameterTypes[0] == typeof(IExpressionEnvironment);
            var n = parameterTypes.Length;
            if (hasEnvironmentArgument)
                n--;

            //variable parameter functions repeat the last parameter type for any extra arguments
            if (func is IEnvironmentVariableParameterFunction && n < Children.Count)
            {
                // Example: with parameter types (env, string, object) and 4 children, the array
                // has 5 slots. Slots 3 and 4 repeat object.
                Type[] newArray = new Type[Children.Count + (hasEnvironmentArgument ? 1 : 0)];
                parameterTypes.CopyTo(newArray, 0);
                for (int i = parameterTypes.Length; i < newArray.Length; i++)
                    newArray[i] = newArray[i - 1];

                parameterTypes = newArray;
            }

            // There is one slot per child plus the environment. converters is indexed by these
            // same positions.
            var pv = new object[Children.Count + (hasEnvironmentArgument ? 1 : 0)];
            var d = 0;

            if (hasEnvironmentArgument)
            {
                pv[0] = env;
                d = 1;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                object val;
                // A parameter typed as an expression receives the child node itself, unevaluated.
                // Other parameters get the child's value, evaluated with env only and not with the
                // instance.
                if (typeof(Model.IExpression).IsAssignableFrom(parameterTypes[d]))
                    val = Children[i];
                else
                    val = Children[i].Evaluate(env);
                pv[d++] = val;
            }

            //convert the values
            for (int i = 0; i < pv.Length; i++)
                pv[i] = converters[i](pv[i]);

            var aggfunc = func as IEnvironmentAggregateFunction;
            if (aggfunc != null)
            {
                // State is saved only after func.Evaluate returns, so a call that throws leaves
                // the earlier state for the next call.
                if (_aggregateState == null)
                    aggfunc.Reset();
                else
                    aggfunc.State = _aggregateState;
            }

            try
            {
                var v = func.Evaluate(pv);
                if (aggfunc != null)
                    _aggregateState = aggfunc.State;
                return v;
            }
            catch (ExpressionTypeException ex)
            {
                // The error is raised again with this node attached. The original exception is not
                // kept as an inner exception.
                throw new ExpressionTypeException(this, ex.Message);
            }
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <returns>A string representing the expression.</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(FunctionName);
            sb.Append("(");
            var sep = false;

            foreach (var child in Children)
            {
                if (sep)
                    sb.Append(", ");
                else
                    sep = true;

                sb.Append(child);
            }

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Formats the expression into a string.
        /// </summary>
        /// <param name="formatter">The (optional) instance of an <see cref="Expressions.Model.IExpressionFormatter"/> used to format the expression.</param>
        /// <returns>A string representing the expression.</returns>
        public override string ToString(Model.IExpressionFormatter formatter)
        {
            // A formatter that handles this type formats the whole call. Otherwise it is still
            // passed down to each argument.
            if (formatter != null && formatter.Handles(GetType()))
                return formatter.Format(this);

            var sb = new System.Text.StringBuilder();
            sb.Append(FunctionName);
            sb.Append("(");
            var sep = false;

            foreach (var child in Children)
            {
                if (sep)
                    sb.Append(", ");
                else
                    sep = true;

                sb.Append(child.ToString(formatter));
            }

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Creates a deep copy of this expression.
        /// </summary>
        /// <returns>A deep copy.</returns>
        public override object Clone()
        {
            FunctionExpression result = (FunctionExpression)base.Clone();
            // base.Clone does not set the name, so it is copied here.
            result.FunctionName = FunctionName;
            return result;
        }
    }
}
