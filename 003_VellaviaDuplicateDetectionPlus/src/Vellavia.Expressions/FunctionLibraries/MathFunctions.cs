namespace Vellavia.Expressions.FunctionLibraries
{
    #region Using Directives

    using System;

    #endregion // Using Directives

    /// <summary>
    /// Provides mathematical support.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class MathFunctions
    {
        #region Public Methods 

        /// <summary>
        /// Returns a rounded value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A value.</returns>
        public static Double Round(Double value)
        {
            // Midpoint values round to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
            return Math.Round(value);
        }

        /// <summary>
        /// Returns a rounded value to a specific number of decimal places.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dp">The number of decimal places.</param>
        /// <returns>A value.</returns>
        public static Double RoundDP(Double value, Int32 dp)
        {
            // dp must be between 0 and 15, otherwise ArgumentOutOfRangeException is thrown.
            // Midpoints round to even, as in Round.
            return Math.Round(value, dp);
        }

        /// <summary>
        /// Returns an Int32 value for a specific value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>An Int32 value.</returns>
        public static Int32 ParseInt32(String value)
        {
            // Culture-sensitive. Throws FormatException for non-numeric text and OverflowException
            // outside the Int32 range.
            return Int32.Parse(value);
        }

        /// <summary>
        /// Returns an Int32 value for a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>An Int32 value.</returns>
        public static Int32 ConvertToInt32(Object value)
        {
            // A null value gives 0, not an exception. A Double is rounded to even first, so 2.5
            // gives 2.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Returns an Int64 value for a specific value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>An Int64 value.</returns>
        public static Int64 ParseInt64(String value)
        {
            return Int64.Parse(value);
        }

        /// <summary>
        /// Returns an Int64 value for a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>An Int64 value.</returns>
        public static Int64 ConvertToInt64(Object value)
        {
            return Convert.ToInt64(value);
        }

        /// <summary>
        /// Returns a double value for a specific value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A double value.</returns>
        public static Double ParseDouble(String value)
        {
            // Uses the current culture's decimal separator, so "1,5" and "1.5" are read
            // differently depending on culture.
            return Double.Parse(value);
        }

        /// <summary>
        /// Returns a double value for a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A double value.</returns>
        public static Double ConvertToDouble(Object value)
        {
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Returns a specific logarithm.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="b">The base.</param>
        /// <returns>A double.</returns>
        public static Double Log(Double value, Int32 b)
        {
            // The base is widened to Double. A base of 1 gives NaN.
            return Math.Log(value, b);
        }

        #endregion // Public Methods 
    }
}
