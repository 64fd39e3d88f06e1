/*
 * Combines child de-dupe rules under a single And or Or operator. Attribute lists and candidate
 * columns are the deduplicated union of the children's. The candidate filter nests each child's
 * filter under the operator, and IsMatch evaluates the children in order, stopping at the first
 * result that decides the outcome. Each child must implement IDeDupeRuleImplementation, or Cast
 * throws InvalidCastException when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Vellavia.Utilities;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    class Multi : Model.Rules.DeDupeRules.Multi, IDeDupeRuleImplementation
    {
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return Children.Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetBaseAttributeNames(org, masterEntityName)).Distinct().ToArray();
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return Children.Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetMatchingAttributeNames(org, masterEntityName)).Distinct().ToArray();
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            var filterExpression = new FilterExpression(Operator == Operator.And ? LogicalOperator.And : LogicalOperator.Or);
            var columns = new HashSet<string>();
            foreach (var child in Children.Cast<IDeDupeRuleImplementation>())
            {
                string[] cs;
                var childexp = child.GetCandidateFilter(masterRecord, org, metadataCache, targetEntityName, out cs);
                // A child that returns no filter is skipped under And, where it adds no
                // constraint. Under Or it is replaced by the satisfied filter, because leaving it
                // out would make the Or narrower than that child's unrestricted result.
                if (childexp != null || Operator == Operator.Or)
                {
                    filterExpression.AddFilter(childexp ?? DeDupeRuleHelpers.CreateSatisfiedFilter(metadataCache, targetEntityName));
                }
                // Columns from all children are merged without duplicates, because each child
                // needs its own attributes on the candidates.
                if (cs != null)
                {
                    columns.UnionWith(cs);
                }
            }
            columnset = columns.ToArray();
            return filterExpression;
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            // Starts at the neutral value for the operator: true for And and false for Or, which
            // is also the result when there are no children. Example: And over [true, false, true]
            // stops at the second child and returns false; Or over [false, true] stops at the
            // second child and returns true.
            bool result = Operator == Operator.And;
            foreach (var child in Children.Cast<IDeDupeRuleImplementation>())
            {
                var isMatch = child.IsMatch(masterRecord, candidateRecord);
                if ((Operator == Operator.And) && (!isMatch))
                {
                    result = false;
                    break;
                }
                if ((Operator == Operator.Or) && (isMatch))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
