namespace Vellavia.Expressions.FunctionLibraries
{
    #region Using Directives

    using System;

    #endregion // Using Directives

    /// <summary>
    /// Provides array support.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class ArrayFunctions
    {
        #region Public Methods 

        /// <summary>
        /// Returns the length of the array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <returns>The length of the array.</returns>
        public static Int32 ArrayLength(Array array)
        {
            // Counts elements across every dimension, so a 2x3 array gives 6. A null array throws
            // NullReferenceException.
            return array.Length;
        }

        #endregion // Public Methods 
    }
}
