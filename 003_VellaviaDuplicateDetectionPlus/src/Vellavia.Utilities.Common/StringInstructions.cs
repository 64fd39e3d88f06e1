using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common
{
    /// <summary>
    /// The edits that turn one string into another, one code a step: '=' keep, '~' substitute, '+' insert, '-' delete.
    /// </summary>
    [ComVisible(true)]
    public sealed class StringInstructions
    {
        private readonly string _instructions;

        /// <summary>
        /// Only code in this assembly builds instances, and ToString returns the given string
        /// unchanged.
        /// </summary>
        internal StringInstructions(string instructions)
        {
            _instructions = instructions;
        }

        public override string ToString()
        {
            return _instructions;
        }
    }
}
