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
        public string[] GetBaseAttributeNames(StandardizedConfiguration standardizedMetadata, string masterEntityName)
        {
            var baseAttributeNames = Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetBaseAttributeNames(standardizedMetadata, masterEntityName)).Distinct().ToArray();
            return baseAttributeNames;
        }

        public string[] GetMatchingAttributeNames(StandardizedConfiguration standardizedMetadata, string masterEntityName)
        {
            var matchingAttributeNames = Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetMatchingAttributeNames(standardizedMetadata, masterEntityName)).Distinct().ToArray();
            return matchingAttributeNames;
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, StandardizedConfiguration standardizedMetadata, string targetEntityName, bool globalSearch, out string[] columnset, out bool contradiction)
        {
            contradiction = false;
            var overallFilter = new FilterExpression(LogicalOperator.And);
            HashSet<string> columns = new HashSet<string>();

            foreach (var child in Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>())
            {
                var filter = child.GetCandidateFilter(masterRecord, org, metadataCache, standardizedMetadata, targetEntityName, globalSearch, out string[] childColumns, out bool childContradiction);
                if (childContradiction)
                    contradiction = true;

                if (filter != null)
                {
                    overallFilter.AddFilter(filter);
                }

                if (childColumns != null)
                    columns.UnionWith(childColumns);
            }

            columnset = columns.ToArray();

            return contradiction ? DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName) : overallFilter;
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord, out DedupeRuleMatchResult result)
        {
            result = new DedupeRuleMatchResult();
            var totalWeight = 0;
            var orderedChildren = Children.OrderByDescending(a => a.Weight).ToList();

            var negativeWeights = orderedChildren.Where(r => r.Weight < 0).Sum(r => r.Weight);
            foreach (var child in orderedChildren)
            {
                var rule = child.Rule as IDeDupeRuleImplementation;

                var matched = rule.IsMatch(masterRecord, candidateRecord, out DedupeRuleMatchResult tempResult);
                if (matched)
                {
                    if (child.Weight < 0)
                    {
                        negativeWeights -= child.Weight;
                    }

                    totalWeight += child.Weight;
                    if (result.MatchText == string.Empty)
                    {
                        result.MatchText = "(" + tempResult.MatchText;
                    }
                    else
                    {
                        result.MatchText += " and " + tempResult.MatchText;
                    }

                    foreach (var baseFieldName in tempResult.BaseFields)
                    {
                        result.BaseFields.Add(baseFieldName);
                    }

                    foreach (var matchingFieldName in tempResult.MatchingFields)
                    {
                        result.MatchingFields.Add(matchingFieldName);
                    }
                }

                if (totalWeight + negativeWeights >= MinimumThreshold)
                {
                    return true;
                }
            }

            result = new DedupeRuleMatchResult();
            return false;
        }

        public SearchFieldMapping[] GetSearchFieldMappings(StandardizedConfiguration standardizedMetadata, string entityName)
        {
            var searchFieldMappings = Children.Select(c => c.Rule).Cast<IDeDupeRuleImplementation>().SelectMany(c => c.GetSearchFieldMappings(standardizedMetadata, entityName)).Distinct().ToArray();
            return searchFieldMappings;
        }

    }
}
