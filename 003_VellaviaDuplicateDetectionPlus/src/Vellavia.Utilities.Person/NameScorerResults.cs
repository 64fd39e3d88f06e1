/*
 * Carries the outcome of NameScorer.ScoreNames, starting at level None with score 0 and all flags
 * false; the constructor and setters are internal, so it is created and filled inside the library.
 */
using System.Runtime.InteropServices;
using Vellavia.Utilities.Person.Model;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public class NameScorerResults
    {
        internal NameScorerResults()
        {
            Level = MatchLevel.None;
            Misspelling = false;
            DoubleBarrelled = false;
            Nickname = false;
            BlankSurname = false;
        }

        public int Score { get; internal set; }
        public MatchLevel Level { get; internal set; }
        public bool Misspelling { get; internal set; }
        public bool DoubleBarrelled { get; internal set; }
        public bool Nickname { get; internal set; }
        public bool BlankSurname { get; internal set; }
    }
}
