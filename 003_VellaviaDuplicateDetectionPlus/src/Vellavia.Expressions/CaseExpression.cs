/*
 * Evaluates a CASE in two forms. With an input, each WHEN value is compared against the input;
 * without one, each WHEN is compared against true. Children holds the optional input at index 0,
 * followed by the WHEN clauses. CheckTypes builds the per-clause converters that Evaluate applies,
 * and Evaluate runs CheckTypes itself if that has not happened yet. Clauses are tested in order,
 * and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
	/// <summary />
	[ComVisible(true)]
	public class CaseExpression: Expression, ICaseExpression
	{
		/// <summary>
		/// When true, index 0 of Children is the input and the clauses start at 1; every accessor
		/// relies on this layout.
		/// </summary>
		private bool _hasInput;
		private Func<object, object>[] _whenConversions;
		/// <summary>
		/// Evaluate checks this array for null to decide whether CheckTypes still has to run.
		/// </summary>
		private Func<object, object>[] _valueConversions;
		
		/// <summary />
		public CaseExpression() { }
		/// <summary />
		public CaseExpression(IExpression input, params IWhenExpression[] cases)
		{
			_hasInput = input != null;

			if (_hasInput)
				Children.Add(input);

			foreach (var when in cases)
				Children.Add((IExpression)when);
		}

		/// <summary />
		public override Type CheckTypes(IExpressionEnvironment env)
		{
			var whenType = typeof(bool);

			if (Input != null)
				whenType = Input.CheckTypes(env);

			var types = new Type[Cases.Length];
			_whenConversions = new Func<object, object>[Cases.Length];
			_valueConversions = new Func<object, object>[Cases.Length];

			for (var i = 0; i < Cases.Length; i++)
			{
				var when = Cases[i];

				if (when.When != null)
				{
					var t = when.When.CheckTypes(env);
					var literal = when.When as ILiteralExpression;

					// A literal WHEN passes its value along so the conversion can depend on it. A
					// clause without a WHEN gets no converter.
					_whenConversions[i] = Utilities.Reflection.ImplicitTypeConverter.GetImplicitConversion(t, whenType, literal != null, literal == null ? null : literal.Value);

					if (_whenConversions[i] == null)
						throw new ExpressionTypeException(this, "Cannot implicitly convert type '" + t.FullName + "' to '" + whenType.FullName + "'");
				}

				types[i] = when.Value.CheckTypes(env);
			}

			// Indexes the first clause, so at least one WHEN clause must be present.
			var returnType = types[0];
			_valueConversions[0] = (o) => o;

			for (var i = 1; i < Cases.Length; i++)
			{
				if (types[i] == returnType)
				{
					_valueConversions[i] = (o) => o;
					continue;
				}

				var literal = Cases[i].Value as ILiteralExpression;
				var conv = Utilities.Reflection.ImplicitTypeConverter.GetImplicitConversion(types[i], returnType, literal != null, literal == null ? null : literal.Value);

				if (conv != null)
				{
					_valueConversions[i] = conv;
					continue;
				}

				// No conversion into the current result type exists, so the later clause's type
				// takes over and every earlier clause must convert to it. For example, if the
				// clause types are int then double and double has no conversion to int, the result
				// becomes double and clause 0 gets an int-to-double converter.
				returnType = types[i];
				_valueConversions[i] = (o) => o;

				for (var j = 0; j < i; j++)
				{
					literal = Cases[j].Value as ILiteralExpression;
					conv = Utilities.Reflection.ImplicitTypeConverter.GetImplicitConversion(types[j], returnType, literal != null, literal == null ? null : literal.Value);

					if (conv != null)
					{
						_valueConversions[j] = conv;
						continue;
					}

					throw new ExpressionTypeException(this, "Cannot implicitly convert type '" + types[j].FullName + "' to '" + returnType.FullName + "'");
				}
			}

			return returnType;
		}

		/// <summary />
		public override object Evaluate(IExpressionEnvironment env)
		{
			if (_valueConversions == null)
				CheckTypes(env);

			// With no input, WHEN results are matched against true, which makes this a searched
			// CASE.
			object input = true;

			if (Input != null)
				input = Input.Evaluate(env);

			for (var i = 0; i < Cases.Length; i++)
			{
				var when = Cases[i];
				var whenValue = input;

				// A clause with no WHEN keeps whenValue equal to the input, so it matches anything
				// and acts as a catch-all.
				if (when.When != null)
				{
					whenValue = when.When.Evaluate(env);
					whenValue = _whenConversions[i](whenValue);
				}

				if ((whenValue == null && input == null) || (whenValue != null && whenValue.Equals(input)))
					return _valueConversions[i](when.Value.Evaluate(env));
			}

			return null;
		}

		/// <summary />
		public IExpression Input
		{
			get
			{
				return _hasInput ? Children[0] : null;
			}

			set
			{
				// Replaces the existing input instead of adding a second one, and setting null
				// turns this back into a searched CASE.
				if (_hasInput)
					Children.RemoveAt(0);

				if (value != null)
					Children.Insert(0, value);

				_hasInput = value != null;
			}
		}

		/// <summary />
		public IWhenExpression[] Cases
		{
			get
			{
				var result = new List<IWhenExpression>();

				// Builds a fresh array on each call, so edits to that array do not reach Children;
				// assign Cases to change the clauses.
				for (var i = _hasInput ? 1 : 0; i < Children.Count; i++)
					result.Add((IWhenExpression)Children[i]);

				return result.ToArray();
			}

			set
			{
				var input = Input;

				Children.Clear();

				if (input != null)
					Children.Add(input);

				foreach (var when in value)
					Children.Add((IExpression)when);
			}
		}

		/// <summary />
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append("CASE ");

			if (Input != null)
			{
				builder.Append(Input);
				builder.Append(" ");
			}
				
			foreach (var when in Cases)
			{
				builder.Append(when);
				builder.Append(" ");
			}

			builder.Append("END");
			return builder.ToString();
		}

		/// <summary />
		public override string ToString(IExpressionFormatter formatter)
		{
			if (formatter != null && formatter.Handles(GetType()))
				return formatter.Format(this);

			var builder = new StringBuilder();
			builder.Append("CASE ");

			if (Input != null)
			{
				builder.Append(Input.ToString(formatter));
				builder.Append(" ");
			}

			foreach (var when in Cases)
			{
				builder.Append(((IExpression)when).ToString(formatter));
				builder.Append(" ");
			}

			builder.Append("END");
			return builder.ToString();
		}

		/// <summary />
		public override object Clone()
		{
			var result = (CaseExpression) base.Clone();
			// The base clone copies the input child but comes from the parameterless constructor,
			// which leaves _hasInput false, so the flag is copied here. The converters are not
			// copied, so the clone is re-checked on its first Evaluate.
			result._hasInput = _hasInput;
			return result;
		}
	}
}
