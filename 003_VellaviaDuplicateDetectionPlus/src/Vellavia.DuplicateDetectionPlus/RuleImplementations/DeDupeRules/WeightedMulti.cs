/*
 * Composite dedupe rule that combines weighted child rules, each of which must implement
 * IDeDupeRuleImplementation. Attribute names are the distinct union of the children's names. The
 * candidate filter ORs the children's filters, so a record comes back if any one of them accepts
 * it. IsMatch adds up the weights of matching children, highest weight first, and stops at the
 * first point where the total is sure to reach MinimumThreshold.
 */
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Vellavia.DuplicateDetectionPlus.Model;
using Microsoft.Xrm.Sdk;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    public class WeightedMulti: Model.Rules.DeDupeRules.WeightedMulti, IDeDupeRuleImplementation
    {
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            // Cast throws InvalidCastException if any child's Rule does not implement
            // IDeDupeRuleImplementation.
            return Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetBaseAttributeNames(org, masterEntityName)).Distinct().ToArray();
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetMatchingAttributeNames(org, masterEntityName)).Distinct().ToArray();
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            var overallFilter = new FilterExpression(LogicalOperator.Or);
            HashSet<string> columns = new HashSet<string>();

            foreach (var weighted in Children)
            {
                var filter = ((IDeDupeRuleImplementation)weighted.Rule).GetCandidateFilter(masterRecord, org, metadataCache, targetEntityName, out string[] childColumns);
                // A non-null child filter is always added, even for a negative weight. A child
                // with no filter but a positive weight adds the filter from CreateSatisfiedFilter
                // in its place, and one with no filter and zero or negative weight adds nothing.
                if (filter != null || weighted.Weight > 0)
                {
                    overallFilter.AddFilter(filter ?? DeDupeRuleHelpers.CreateSatisfiedFilter(metadataCache, targetEntityName));
                }

                // Columns from every child are merged into one set, so each column name appears
                // once in columnset.
                if (childColumns != null)
                    columns.UnionWith(childColumns);
            }

            columnset = columns.ToArray();

            return overallFilter;
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            var totalWeight = 0;
            // Positive weights are checked first, so a match can be confirmed early, before any
            // negative child is run.
            var orderedChildren = Children.OrderByDescending(a => a.Weight).ToList();

            // Starts as the sum of all negative weights, the most the unchecked negative children
            // could still take away.
            var negativeWeights = orderedChildren.Where(r => r.Weight < 0).Sum(r => r.Weight);
            foreach (var child in orderedChildren)
            {
                var rule = child.Rule as IDeDupeRuleImplementation;

                var matched = rule.IsMatch(masterRecord, candidateRecord);
                if (child.Weight < 0)
                {
                    // Removes this child from the pending negative amount; if it matched, its
                    // weight is added to totalWeight below instead.
                    negativeWeights -= child.Weight;
                }

                if (matched)
                {
                    totalWeight += child.Weight;
                }

                // The sum is the matched weight so far plus the worst case from the negatives not
                // yet checked. With weights 5, 3 and -4 and threshold 4, negatives start at -4.
                // After 5 matches, 5-4=1, below 4. After 3 matches, 8-4=4 and the method returns
                // true. With no children it returns false.
                if (totalWeight + negativeWeights >= MinimumThreshold)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
