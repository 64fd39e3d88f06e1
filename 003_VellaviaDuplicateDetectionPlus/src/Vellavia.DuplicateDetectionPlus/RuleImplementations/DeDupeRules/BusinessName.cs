using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.Address.Core;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities;
using Vellavia.Utilities.D365.Metadata;
using CompanyNameField = Vellavia.DuplicateDetectionPlus.Model.CompanyNameField;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <inheritdoc />
    /// <summary>Duplicate Company name field</summary>
    public class CHName : Model.Rules.DeDupeRules.CHName, IDeDupeRuleImplementation
    {
        /// <inheritdoc />
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName) => new[] { BaseFieldName };

        /// <inheritdoc />
        public string[] GetMatchingAttributeNames(IOrganizationService org, string logicalName) => new[] { MatchingFieldName };

        /// <inheritdoc />
        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // An empty MatchingFieldName means the candidate is compared on the same field as the
            // master.
            var actualMatchingFieldName = string.IsNullOrEmpty(MatchingFieldName) ? BaseFieldName : MatchingFieldName;
            columnset = new [] { actualMatchingFieldName };

            var businessName = masterRecord.GetAttributeValue<string>(BaseFieldName);
            // A blank master name can never be a duplicate. Returning null here would mean no
            // restriction and pull every record.
            if (string.IsNullOrEmpty(businessName))
            {
                // The base Company Name is empty, matching is guaranteed to fail
                // It is not safe to return null in this case, so return a filter that matches no records.
                return DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
            }

            RelatedField relatedField;
            // A related field moves the lookup to the related entity and its attribute. The
            // condition then reaches it through the lookup, as lookup:type.attribute.
            if (RelatedField.TryParse(actualMatchingFieldName, out relatedField))
            {
                targetEntityName = relatedField.RelatedType;
                actualMatchingFieldName = relatedField.RelatedAttribute;
            }

            CompanyNameField companyNameField = CompanyNameField.GetCompanyNameField(org, targetEntityName, this, actualMatchingFieldName);
            // Only an active company name field holds a standardized value to query on. The master
            // name is parsed with that same field, so both sides of the Equal are in one form.
            if (companyNameField?.Active ?? false)
            {
                var filter = new FilterExpression();
                if (relatedField != null)
                {
                    filter.AddCondition(relatedField.LookupField + ":" + relatedField.RelatedType + "." + companyNameField.StandardizedAttributeName, ConditionOperator.Equal, companyNameField.Parse(businessName).BusinessName);
                }
                else
                {
                    filter.AddCondition(companyNameField.StandardizedAttributeName, ConditionOperator.Equal, companyNameField.Parse(businessName).BusinessName);
                }
                return filter;
            }
            // There are no fields in the system that hold the standardized business name, so the names cannot be compared in the query
            // Return a filter that matches every record and compare the names in IsMatch instead.
            return DeDupeRuleHelpers.CreateSatisfiedFilter(metadataCache, targetEntityName);
        }

        /// <inheritdoc />
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            var masterString = masterRecord.GetAttributeValue<string>(BaseFieldName);
            var theirString = candidateRecord.GetAttributeValue<string>(string.IsNullOrEmpty(MatchingFieldName) ? BaseFieldName : MatchingFieldName);
            // A missing name on either side never matches, so two blank records are not
            // duplicates.
            if (masterString == null || theirString == null) return false;
            // Both names use the same IgnoreSpaces, MatchOptions and ParseOptions, so Equals
            // compares them under one set of rules.
            CompaniesHouseName masterBusinessName =  new CompaniesHouseName(masterString, IgnoreSpaces, MatchOptions, ParseOptions);
            CompaniesHouseName theirBusinessName = new CompaniesHouseName(theirString, IgnoreSpaces, MatchOptions, ParseOptions);
            return masterBusinessName.Equals(theirBusinessName);
        }
    }
}
