using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person.Model
{
    /// <summary>How closely two names match, weakest first.</summary>
    [ComVisible(true)]
    public enum MatchLevel
    {
        /// <summary>
        /// Declared order matters: NameScorer compares levels with &lt; and Math.Max.
        /// </summary>
        None,
        Premise,
        Surname,
        Initial,
        Forename
    }
}
