namespace Vellavia.Utilities.Merge
{
    using System.Collections.Generic;

    /// <summary>
    /// Merges candidates of a type into one value.
    /// </summary>
    /// <typeparam name="TInput">The candidate type</typeparam>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IMergeRule<TInput>
    {
        /// <summary>
        /// Returns one merged value; MergeRule returns null when no group is valid.
        /// </summary>
        object Merge(IEnumerable<TInput> candidates);
    }
}
