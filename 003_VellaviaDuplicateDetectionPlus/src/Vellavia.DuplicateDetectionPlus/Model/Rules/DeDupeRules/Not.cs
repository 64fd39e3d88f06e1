/*
 * Dedupe rule data that wraps one child rule in Child.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class Not : DeDupePlusRule
    {
        public DeDupePlusRule Child { get; set; }
    }
}
