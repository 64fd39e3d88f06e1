/*
 * Merge rule holding one Value typed as object, so a value of any type fits.
 */
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public class StaticValue : MergeRule
    {
        public object Value { get; set; }
    }
}
