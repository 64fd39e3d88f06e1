/*
 * Composite rule: Children are combined by Operator, which allows nested rule trees.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class Multi : DeDupePlusRule
    {
        public DeDupePlusRule[] Children { get; set; }

        public Operator Operator { get; set; }
    }
}
