/*
 * Builds two fixed query filters on an entity's primary id attribute, which is looked up through
 * the metadata cache: one that no record can satisfy and one that every record satisfies. Rules
 * return these, instead of null, when the query stage can exclude all candidates or has nothing to
 * narrow by.
 */
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    internal static class DeDupeRuleHelpers
    {
        public static FilterExpression CreateContradictionFilter(MetadataCache metadataCache, string logicalName)
        {
            var md = metadataCache.GetEntityMetadata(logicalName);
            var pk = md.PrimaryIdAttribute;
            // A primary id cannot be both null and not null, so this And filter returns no rows.
            return new FilterExpression(LogicalOperator.And)
            {
                Conditions =
                {
                    new ConditionExpression(pk, ConditionOperator.Null),
                    new ConditionExpression(pk, ConditionOperator.NotNull)
                }
            };
        }

        public static FilterExpression CreateSatisfiedFilter(MetadataCache metadataCache, string logicalName)
        {
            var md = metadataCache.GetEntityMetadata(logicalName);
            var pk = md.PrimaryIdAttribute;
            // The primary id is set on stored records, so this single condition lets each
            // candidate through.
            return new FilterExpression
            {
                Conditions =
                {
                    new ConditionExpression(pk, ConditionOperator.NotNull),
                }
            };
        }
    }
}
