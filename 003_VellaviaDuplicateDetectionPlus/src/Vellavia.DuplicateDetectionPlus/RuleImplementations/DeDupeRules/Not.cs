/*
 * De-duplication rule that inverts a child rule. It passes attribute-name requests straight to the
 * child and negates the child's IsMatch result. The child must implement
 * IDeDupeRuleImplementation, or every cast throws.
 */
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
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return ((IDeDupeRuleImplementation)Child).GetBaseAttributeNames(org, masterEntityName);
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return ((IDeDupeRuleImplementation)Child).GetMatchingAttributeNames(org, masterEntityName);
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // Can't double reverse rules, as it makes it impossible to tell them apart from the exact false cases.
            // Solution in this scenario is to remove the double negative.

            var result = ((IDeDupeRuleImplementation)Child).GetCandidateFilter(masterRecord, org, metadataCache, targetEntityName, out columnset);

            return null;
        }

        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            // For example, a Domain child that found no domain returns false, so this rule reports
            // a match.
            return !((IDeDupeRuleImplementation)Child).IsMatch(masterRecord, candidateRecord);
        }
    }
}
