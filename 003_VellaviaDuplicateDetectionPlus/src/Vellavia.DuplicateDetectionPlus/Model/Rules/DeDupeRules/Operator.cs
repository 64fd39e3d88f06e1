/*
 * Names the two logical operators, And and Or, with default values 0 and 1.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public enum Operator
    {
        And,
        Or
    }
}
