namespace Vellavia.Expressions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Data;
    using Vellavia.Expressions.Model;
    
    /// <summary>
    /// An aggregate expression environment function that averages
    /// the supplied numbers.
    /// </summary>
    [ComVisible(true)]
    public class AvgFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Avg";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function as a decimal.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            if(parameters[0] != null)
            {
                _state.Sum += Convert.ToDecimal(parameters[0]);
                _state.Count++;
            }

            return _state.Count == 0 ? null : Convert.ChangeType(_state.Sum / _state.Count, _state.ReturnType);
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType; 
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            {
                return new[] { _state.ReturnType };
            }

            set 
            {
                AssertNumericType(Name, value.Single());
                Reset();
                _state.ReturnType = value.Single();
            }
        }
        
        internal static void AssertNumericType(String function, Type type)
        {
            if(type != typeof(Decimal) 
                && type != typeof(Double) 
                && type != typeof(Single)
                && type != typeof(Int32)
                && type != typeof(Int64))
            {
                throw new ExpressionTypeException(null, "Unsupported type '" + type.Name + "' for function '" + function + "'");
            }
        }

        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new AvgState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state;
        }

        public Object State
        {
            get 
            {
                return _state;
            }
            set
            {
                _state = (AvgState)value;
            }
        }

        #endregion
        
        #region Private State Classes

        private class AvgState
        {
            public decimal Sum { get; set; }
            public int Count { get; set; }
            public Type ReturnType { get; set; }
        }

        private AvgState _state;

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the value
    /// of the supplied expression with the greatest supplied ranking.
    /// </summary>
    [ComVisible(true)]
    public class BestFunction : IEnvironmentAggregateFunction, IEnvironmentVariableParameterFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Best";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var value       = parameters[0];
            var ranking     = parameters.Skip(1).Cast<IComparable>().ToArray();
            
            if(_state.Ranking == null)
            {
                _state.Best = value;
                _state.Ranking = ranking; 
            }
            else
            {
                for(var i = 0; i < ranking.Length; i += 2)
                {
                    int comparison;
                    if(ranking[i] == null && _state.Ranking[i] == null)
                    {
                        comparison = 0;
                    }
                    else if(ranking[i] == null)
                    {
                        comparison = -1;
                    }
                    else if(_state.Ranking[i] == null)
                    {
                        comparison = 1;
                    }
                    else
                    {
                        comparison = ranking[i].CompareTo(_state.Ranking[i]);
                    }

                    if(((String)ranking[i+1]).ToLower() == "desc")
                    {
                        comparison = -comparison;
                    }
                    else if(((String)ranking[i+1]).ToLower() != "asc")
                    {
                        throw new ExpressionTypeException(null, String.Format("Invalid comparison type '{0}'. Expected 'asc' or 'desc'.", ranking[i+1]));
                    }
                    
                    if(comparison > 0)
                    {
                        _state.Best = value;
                        _state.Ranking = ranking;
                    }
                    
                    if(comparison != 0)
                    {
                        break;
                    }
                }
            }

            return _state.Best;
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType;
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object), typeof(IComparable) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            {
                return new[] { _state.ReturnType, typeof(IComparable) };
            }
            
            set 
            {
                Reset();
               
                _state.ReturnType = value[0];
                bool foundError = false;
                if(value.Length % 2 != 1)
                {
                    foundError = true;
                }
                else
                {
                    for(var i = 2; i < value.Length; i+=2)
                    {
                        if(value[i] != typeof(String))
                        {
                            foundError = true;
                            break;
                        }
                    }
                }

                if(foundError)
                {
                    throw new ExpressionTypeException(null, "Invalid parameters for function 'Best'. Parameters must be (value to return, value to compare, comparison type 'asc' or 'desc'), with value to compare and comparison type being repeated 1 or more times.");
                }
            }
        }
        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new BestState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state;
        }

        public Object State
        {
            get 
            {
                return _state;
            }
            set
            {
                _state = (BestState)value;
            }
        }

        #endregion

        #region Private State

        private class BestState
        {
            public object Best { get; set; }
            public IComparable[] Ranking { get; set; }
            public Type ReturnType { get; set; }
        }

        private BestState _state;

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that concatenates the 
    /// supplied String values.
    /// </summary>
    [ComVisible(true)]
    public class ConcatFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            { 
                return "Concat"; 
            }
        }
       
        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function as a concatenated String.
        /// <value>An empty String if no values were supplied, otherwise a 
        /// concatenated collection of the values separated by commas (,).
        /// </value>
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            if(parameters[0] != null)
            {
                _state.Values[(String)parameters[0]] = true;
            }
            return String.Join(", ", _state.Values.Keys.OrderBy(s => s).ToArray());
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(String);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(String) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            _state = new ConcatState();
        }

        public Object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = (ConcatState)value;
            }
        }

        #endregion

        #region Private State Class

        private class ConcatState
        {
            public ConcatState()
            {
                Values = new Dictionary<String, Boolean>();
            }

            public IDictionary<String, Boolean> Values { get; private set; }
        }
        
        private ConcatState _state;

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the count of
    /// records.
    /// </summary>
    [ComVisible(true)]
    public class CountFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Count";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function as an Int32.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            if(parameters[0] != null)
            {
                _count++;
            }
            return _count;
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(Int32);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }
        
        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            _count = 0;
        }

        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get
            {
                return _count;
            }
            set
            {
                _count = (Int32)value;
            }
        }

        #endregion

        #region Private State

        private Int32 _count;

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the count of
    /// the supplied truthy expression.
    /// </summary>
    [ComVisible(true)]
    public class CountIfFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "CountIf";
            }
        }
        
        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function as an Int32.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var val = parameters[0];
            Int32 number;
            _state.Count.TryGetValue(true, out number);
            if(val == null || false.Equals(val))
            {
                return number;
            }

            number++;
            _state.Count[true] = number;
            return number;
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(Int32);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            _state = new CountIfState();
        }

        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = (CountIfState)value;
            }
        }

        #endregion
        
        #region Private State Class

        private class CountIfState
        {
            public CountIfState()
            {
                Count = new Dictionary<Object, Int32>();
            }

            public IDictionary<Object, Int32> Count { get; }
        }

        private CountIfState _state;

        #endregion
    }


    /// <summary>
    /// An expression environment function that yields true of the first
    /// supplied field has a value in the environment, otherwise false.
    /// </summary>
    [ComVisible(true)]
    public class DefinedFunction : IEnvironmentFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "defined";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var environment = (IExpressionEnvironment)parameters[0];
            var fieldExpression = (IFieldExpression)parameters[1];

            if(!environment.Fields.TryGetValue(fieldExpression.FieldName, out var field))
            {
                return false;
            }

            return field != null && environment.Fields.Contains(field);
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(Boolean);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(IExpressionEnvironment), typeof(IFieldExpression) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion
    }

    /// <summary>
    /// An expression environment function that applies the supplied expression to an array as an anonymous type
    /// </summary>
    [ComVisible(true)]
    public class ForEachFunction : IEnvironmentFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "foreach";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function, a concatenation of all fields combined in the provided expression.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var environment = (IExpressionEnvironment)parameters[0];
            var applyTo  = (Array)parameters[1];
            var expression = (IExpression)parameters[2];
            var result = "";
            foreach(var element in applyTo)
            {
                var elementEnvironment = new ObjectExpressionEnvironment(element);
                var evaluatedExp = expression.Evaluate(elementEnvironment);
                var strForm = evaluatedExp.ToString();
                result += strForm;
            }
            return result;
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(String);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(IExpressionEnvironment), typeof(Array), typeof(IExpression) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion
    }

    /// <summary>
    /// An expression environment function that yields the value of the
    /// that matches the supplied regex.
    /// </summary>
    [ComVisible(true)]
    public class GetFieldFunction : IEnvironmentFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "getfield";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var environment = (IExpressionEnvironment)parameters[0];
            var regex = new System.Text.RegularExpressions.Regex((String)parameters[1], System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (var field in environment.Fields)
            {
                if (regex.IsMatch(field.Name) == true)
                {
                    return field.Value;
                }
            }

            throw new ArgumentOutOfRangeException();
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(Object);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(IExpressionEnvironment), typeof(String) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion
    }

    /// <summary>
    /// An expression environment function that evaluates each supplied parameter
    /// in turn until a non-null value is observed and yields this value.
    /// </summary>
    /// <remarks>
    /// A name that follows the form of "field" followed by a zero based index is used
    /// to reference each field within the environment used to evaluate the function,
    /// effectively creating parameters named field0, field1, field2, field3, ... fieldN.
    /// </remarks>
    [ComVisible(true)]
    public class IfNullFunction : IEnvironmentVariableParameterFunction
    {
        #region IEnvironmentVariableParameterFunction Members

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            for(var i = 0; i < parameters.Length; i++)
            {
                var name = String.Format("field{0}", i);
                ((Field)_caseEnvironment.Fields[name]).Value = parameters[i];
            }
            return _caseExpression.Evaluate(_caseEnvironment);
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType { get; private set; }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes 
        {
            get { return new[] { typeof(Object) }; }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            { 
                return _suppliedTypes;
            }
            set
            {
                _suppliedTypes = value;
                _caseEnvironment = new ExpressionEnvironment();
                var whenExpressions = new IWhenExpression[value.Length];
                for(var i = 0; i < value.Length; i++)
                {
                    var name = String.Format("field{0}", i);
                    _caseEnvironment.Fields.Add(new Field(name, value[i]));
                    whenExpressions[i] = name.Field().When(name.Field().NotNull());
                }
                _caseExpression = new CaseExpression(null, whenExpressions);
                ReturnType = _caseExpression.CheckTypes(_caseEnvironment);
            }
        }

        #endregion

        #region IEnvironmentFunction Members

        
        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "IfNull";
            }
        }

        #endregion

        #region Private Data

        private Type[] _suppliedTypes;
        private IExpressionEnvironment _caseEnvironment;
        private IExpression _caseExpression;

        #endregion
    }

    /// <summary>
    /// An expression environment function that yields the contents of the
    /// file specified in the supplied argument (BaseDirectory is used as the
    /// base path).
    /// </summary>
    [ComVisible(true)]
    public class IncludeFileFunction : IEnvironmentFunction
    {
        /// <summary>
        /// Gets or sets the base directory for the function.
        /// </summary>
        public String BaseDirectory { get; set; }

        #region IEnvironmentFunction Members
        
        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            { 
                return "IncludeFile"; 
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var filePath = (String)parameters[0];
            var combined = System.IO.Path.Combine(BaseDirectory ?? String.Empty, filePath);
            var fullPath = System.IO.Path.GetFullPath(combined);
            var basePath = System.IO.Path.GetFullPath(String.IsNullOrEmpty(BaseDirectory) ? "." : BaseDirectory);
            if(!IsWithinDirectory(basePath, fullPath))
            {
                throw new ArgumentException("File '" + filePath + "' is outside the base directory.");
            }
            return System.IO.File.ReadAllText(fullPath);
        }

        private static Boolean IsWithinDirectory(String basePath, String fullPath)
        {
            var prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())
                ? basePath
                : basePath + System.IO.Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return typeof(String);
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(String) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes { get; set; }

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the maximum
    /// number.
    /// </summary>
    [ComVisible(true)]
    public class MaxFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Max";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var value = (IComparable)parameters[0];
                
            if(value != null)
            {
                if(_state.Max == null || _state.Max.CompareTo(value) < 0)
                {
                    _state.Max = value;
                }
            }
            
            return _state.Max;            
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType;
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(IComparable) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            { 
                return new[] { _state.ReturnType };
            }
            set 
            {
                Reset();
                _state.ReturnType = value[0];
            }
        }

        #endregion
        
        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new MaxState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state;
        }

        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = (MaxState)value;
            }
        }

        #endregion

        #region  Private State

        private class MaxState
        {
            public IComparable Max { get; set; }
            public Type ReturnType { get; set; }
        }

        private MaxState _state;
                
        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the min number.
    /// </summary>
    [ComVisible(true)]
    public class MinFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Min";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            var value = (IComparable)parameters[0];
                    
            if(value != null)
            {
                if(_state.Min== null || _state.Min.CompareTo(value) > 0)
                {
                    _state.Min = value;
                }
            }
            
            return _state.Min;            
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType;
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            { 
                return new[] { typeof(IComparable) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            { 
                return new[] { _state.ReturnType };
            }
            set 
            {
                Reset();
                _state.ReturnType = value[0];
            }
        }

        #endregion

        #region IEnvironmentAggregateFunction Members
        
        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new MinState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state; 
        }

        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = (MinState)value;
            }
        }

        #endregion

        #region  Private State

        private class MinState
        {
            public IComparable Min { get; set; }
            public Type ReturnType { get; set; }
        }

        private MinState _state;
        
        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that yields the mode
    /// number.
    /// </summary>
    [ComVisible(true)]
    public class ModeFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "Mode";
            }
        }
        
        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>

        public Object Evaluate(params Object[] parameters)
        {
            var val = parameters[0];
            if(val != null)
            {
                Int32 number;
                _state.Count.TryGetValue(val, out number);
                number++;
                _state.Count[val] = number;
                if(number > _state.MaxCount)
                {
                    _state.MaxCount = number;
                    _state.Mode = val;
                }
            }
            return _state.Mode;
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType;
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            {
                return new[] { _state.ReturnType };
            }
            set 
            {
                Reset();
                _state.ReturnType = value.Single();
            }
        }

        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new ModeState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state;
        }
        
        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = (ModeState)value;
            }
        }

        #endregion

        #region Private Stat Class

        private class ModeState
        {
            public ModeState()
            {
                Count = new Dictionary<Object, Int32>();
            }

            public IDictionary<Object, Int32> Count { get; private set; }
            public Int32 MaxCount { get; set; }
            public Object Mode { get; set; }
            public Type ReturnType { get; set; }
        }

        private ModeState _state;
        
        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that sums the supplied
    /// numbers.
    /// </summary>
    [ComVisible(true)]
    public class SumFunction : IEnvironmentAggregateFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public virtual String Name
        {
            get 
            {
                return "Sum";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function, of the type of the supplied numbers.
        /// </returns>
        public virtual Object Evaluate(params Object[] parameters)
        {
            if(parameters[0] != null)
            {
                _state.Sum += Convert.ToDecimal(parameters[0]);
            }

            return Convert.ChangeType(_state.Sum, _state.ReturnType);
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _state?.ReturnType;
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public virtual Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public virtual Type[] SuppliedTypes
        {
            get 
            {
                return new[] { _state.ReturnType };
            }

            set 
            {
                AvgFunction.AssertNumericType(Name, value.Single());
                Reset();
                _state.ReturnType = value.Single();
            }
        }

        #endregion

        #region IEnvironmentAggregateFunction Members

        /// <summary>
        /// Resets the function for evaluation in a new aggregation.
        /// </summary>
        public void Reset()
        {
            var state = new SumState();
            if(_state != null)
            {
                state.ReturnType = _state.ReturnType;
            }
            _state = state;
        }

        /// <summary>
        /// Gets the aggregation state.
        /// </summary>
        public Object State
        {
            get 
            {
                return _state;
            }
            set
            {
                _state = (SumState)value;
            }
        }

        #endregion

        #region Private State Class

        private class SumState
        {
            public decimal Sum { get; set; }
            public Type ReturnType { get; set; }
        }

        private SumState _state;

        #endregion
    }

    /// <summary>
    /// An aggregate expression environment function that sums the supplied
    /// numbers for which the supplied condition is true.
    /// </summary>
    [ComVisible(true)]
    public class SumIfFunction : SumFunction
    {
        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public override String Name
        {
            get 
            {
                return "SumIf";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters: the number and the condition.
        /// </param>
        /// <returns>
        /// The result of the function, of the type of the supplied numbers.
        /// </returns>
        public override Object Evaluate(params Object[] parameters)
        {
            return base.Evaluate((Boolean)parameters[1] ? parameters[0] : null);
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public override Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object), typeof(Boolean) }; 
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public override Type[] SuppliedTypes
        {
            get 
            {
                return new[] { base.SuppliedTypes[0], typeof(Boolean) };
            }

            set 
            {
                base.SuppliedTypes = new[] { value[0] };
            }
        }
    }

    /// <summary>
    /// An expression environment function that yields the supplied value, or
    /// the default value of its type when it is null (an empty String for
    /// String values).
    /// </summary>
    [ComVisible(true)]
    public class ValueOrDefaultFunction : IEnvironmentFunction
    {
        #region IEnvironmentFunction Members

        /// <summary>
        /// Gets the name of the function, as used within expression
        /// definitions.
        /// </summary>
        public String Name
        {
            get 
            {
                return "ValueOrDefault";
            }
        }

        /// <summary>
        /// Evaluates the function with the supplied parameters.
        /// </summary>
        /// <param name="parameters">
        /// The values of the function parameters.
        /// </param>
        /// <returns>
        /// The result of the function.
        /// </returns>
        public Object Evaluate(params Object[] parameters)
        {
            if(parameters[0] != null)
            {
                return parameters[0];
            }

            if(ReturnType == typeof(String))
            {
                return String.Empty;
            }

            return ReturnType != null && ReturnType.IsValueType ? Activator.CreateInstance(ReturnType) : null;
        }

        /// <summary>
        /// Gets the System.Type returned by the function.
        /// </summary>
        public Type ReturnType
        {
            get 
            {
                return _suppliedTypes?[0];
            }
        }

        /// <summary>
        /// Gets the System.Type's of the function parameters.
        /// </summary>
        public Type[] ParameterTypes
        {
            get 
            {
                return new[] { typeof(Object) };
            }
        }

        /// <summary>
        /// Gets or sets the types supplied to the functon parameters, used to 
        /// ensure that given these types a valid function signature will be 
        /// matched.
        /// </summary>
        public Type[] SuppliedTypes
        {
            get 
            {
                return _suppliedTypes;
            }
            set
            {
                _suppliedTypes = value;
            }
        }

        #endregion

        #region Private Data

        private Type[] _suppliedTypes;

        #endregion
    }
}
