/*
 * Empty abstract base for the merge rule settings classes.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata.Query;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules
{
    public abstract class MergeRule
    {
    }
}
