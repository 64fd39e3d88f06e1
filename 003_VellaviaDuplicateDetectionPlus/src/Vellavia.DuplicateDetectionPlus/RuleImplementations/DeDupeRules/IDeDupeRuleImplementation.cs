using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <summary>A dedupe rule read from a configuration: the query that finds the candidates of a record, and the test of each candidate</summary>
    public interface IDeDupeRuleImplementation
    {
        /// <summary>The fields of the record being checked that the rule reads</summary>
        string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName);

        /// <summary>The fields of the candidate records that the rule reads</summary>
        string[] GetMatchingAttributeNames(IOrganizationService org, string logicalName);

        /// <summary>The criteria of the candidates of <paramref name="masterRecord"/> in <paramref name="targetEntityName"/> (null: no restriction), and the columns IsMatch needs</summary>
        FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset);

        /// <summary>Whether a candidate found by the filter of the last GetCandidateFilter call is a duplicate</summary>
        bool IsMatch(Entity masterRecord, Entity candidateRecord);
    }
}
