/*
 * Dedupe rule data: child rules, each paired with an integer weight, plus an integer minimum
 * threshold.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class WeightedMulti : DeDupePlusRule
    {
        public WeightedRule[] Children { get; set; }

        public int MinimumThreshold { get; set; }
    }

    public class WeightedRule
    {
        public DeDupePlusRule Rule { get; set; }

        public int Weight { get; set; }
    }
}
