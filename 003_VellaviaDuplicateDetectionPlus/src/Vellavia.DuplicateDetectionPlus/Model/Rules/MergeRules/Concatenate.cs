/*
 * Merge rule settings for SourceField; the constructor sets Delimiter to ",", and the Unique,
 * IncludeBlanks and Sorted flags start false.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class Concatenate : MergeRule
    {
        public Concatenate()
        {
            this.Delimiter = ",";
        }

        public string SourceField { get; set; }

        public bool Unique { get; set; }

        public bool IncludeBlanks { get; set; }

        public string Delimiter { get; set; }

        public bool Sorted { get; set; }
    }
}
