using Vellavia.Utilities.D365.Metadata;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Linq;




namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    public class Not : Model.Rules.DeDupeRules.Not, IDeDupeRuleImplementation
    {
        public string[] GetBaseAttributeNames(StandardizedConfiguration standardizedMetadata, string masterEntityName)
        {
            var fields = ((IDeDupeRuleImplementation)Child).GetBaseAttributeNames(standardizedMetadata, masterEntityName);
            return fields;
        }

        public string[] GetMatchingAttributeNames(StandardizedConfiguration standardizedMetadata, string masterEntityName)
        {
            var fields = ((IDeDupeRuleImplementation)Child).GetMatchingAttributeNames(standardizedMetadata, masterEntityName);
            return fields;
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, StandardizedConfiguration standardizedMetadata, string targetEntityName, bool globalSearch, out string[] columnset, out bool contradiction)
        {
            contradiction = false;
            // Can't double reverse rules, as it makes it impossible to tell them apart from the exact false cases.
            // Solution in this scenario is to remove the double negative.

            var result = ((IDeDupeRuleImplementation)Child).GetCandidateFilter(masterRecord, org, metadataCache, standardizedMetadata, targetEntityName, globalSearch, out columnset, out bool childContradiction);

            return null;
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord, out DedupeRuleMatchResult result)
        {
            result = new DedupeRuleMatchResult();
            result.MatchText = string.Empty;
            DedupeRuleMatchResult ignore;
            return !((IDeDupeRuleImplementation)Child).IsMatch(masterRecord, candidateRecord, out ignore);
        }

        public SearchFieldMapping[] GetSearchFieldMappings(StandardizedConfiguration standardizedMetadata, string entityName)
        {
            var result = ((IDeDupeRuleImplementation)Child).GetSearchFieldMappings(standardizedMetadata, entityName);
            return result;
        }
    }
}
