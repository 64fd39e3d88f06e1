/*
 * Empty abstract root of every rule type that DeDupePlusRules deserializes.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public abstract class DeDupePlusRule
    {
    }
}
