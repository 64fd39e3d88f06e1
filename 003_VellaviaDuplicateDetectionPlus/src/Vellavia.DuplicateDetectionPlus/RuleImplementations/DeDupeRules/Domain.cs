/*
 * De-duplication rule that treats records as duplicates when they share an extracted domain value.
 * GetCandidateFilter reads the master record's active domain fields, extracts the domains, and
 * drops excluded ones. It then builds an OR query over the standardized domain attributes of the
 * target entity. The values and attribute names it finds are kept in instance fields, which
 * IsMatch later compares against each candidate. GetCandidateFilter must therefore run first on
 * the same instance, and each call replaces the state left by the one before.
 */
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Vellavia.Utilities.D365.Metadata;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Utilities.Common;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    public class Domain : Model.Rules.DeDupeRules.Domain, IDeDupeRuleImplementation
    {

        /// <summary>
        /// Returns the configured names whatever the organization or entity passed in.
        /// </summary>
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return BaseFieldNames;
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string logicalName)
        {
            return MatchingFieldNames;
        }

        /// <summary>
        /// Filled by GetCandidateFilter and read by IsMatch; they stay null until the first filter
        /// call.
        /// </summary>
        private string[] _targetAttributeNames;
        private string[] _values;

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            /* If the target entity is not the same as the master entity, switch the target to use the appropriate fields. */
            bool isOtherEntity = masterRecord.LogicalName != targetEntityName;
            HashSet<string> targetAttributeNamesSet = new HashSet<string>();

            HashSet<string> values = new HashSet<string>();
            FilterExpression filter = new FilterExpression(LogicalOperator.Or);
            // Keeps only domain fields listed in BaseFieldNames that are active and whose
            // ExcludeTld flag equals this rule's ExcludeTLD.
            var domainFields = DomainField.GetDomainFields(org, masterRecord.LogicalName).Where(d => d.AttributeName.In(BaseFieldNames) && d.Active && d.ExcludeTld == ExcludeTLD).ToArray();

            foreach (var domainField in domainFields)
            {
                if (!masterRecord.Contains(domainField.AttributeName))
                {
                    continue;
                }

                var rawValue = masterRecord[domainField.AttributeName];
                if (rawValue == null)
                {
                    continue;
                }

                // A value that is not a string reaches Extract as null.
                var stringValue = rawValue as string;
                var extracted = domainField.Extract(stringValue);
                if (string.IsNullOrEmpty(extracted))
                {
                    continue;
                }

                if (ExcludedDomains != null && ExcludedDomains.Contains(extracted))
                {
                    continue;
                }

                // The set merges duplicates, so the same domain found in two fields yields a
                // single search value.
                values.Add(extracted);
            }

            // With no usable domain, the stored state is emptied so a later IsMatch has nothing to
            // compare and returns false.
            if (values.Count == 0)
            {
                columnset = new string[0];
                _values = new string[0];
                _targetAttributeNames = new string[0];
                return DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
            }

            // For the same entity, the master's own domain fields are reused, and their
            // standardized attributes are searched.
            if (isOtherEntity)
            {
                domainFields = DomainField.GetDomainFields(org, targetEntityName).Where(d => d.AttributeName.In(MatchingFieldNames) && d.Active && d.ExcludeTld == ExcludeTLD).ToArray(); ;
            }

            // One Equal condition is added per field and value under OR; for example, 2 fields and
            // 3 domains give 6 conditions, and the column set holds the 2 distinct standardized
            // names.
            foreach (var domainField in domainFields)
            {
                foreach (var value in values)
                {
                    filter.AddCondition(domainField.StandardizedAttributeName, ConditionOperator.Equal, value);
                    targetAttributeNamesSet.Add(domainField.StandardizedAttributeName);
                }
            }

            _targetAttributeNames = targetAttributeNamesSet.ToArray();
            _values = values.ToArray();
            columnset = _targetAttributeNames;
            return filter;
        }

        /// <summary>
        /// Returns true as soon as any stored domain equals any string in the candidate's
        /// standardized attributes; the master record itself is not read here.
        /// </summary>
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            foreach (var value in _values)
            {
                if (value == null)
                {
                    continue;
                }

                if (ExcludedDomains != null && ExcludedDomains.Contains(value))
                {
                    continue;
                }

                foreach (var targetAttributeName in _targetAttributeNames)
                {
                    if (candidateRecord.Contains(targetAttributeName))
                    {
                        object foundValue = candidateRecord[targetAttributeName];
                        string foundString = foundValue as string;
                        if (foundString == null)
                        {
                            continue;
                        }
                        // Exclusion is checked on the candidate side too, so an excluded domain on
                        // the candidate never produces a match.
                        if (ExcludedDomains != null && ExcludedDomains.Contains(foundString))
                        {
                            continue;
                        }
                        // The == operator compares case-sensitively and ordinally, so
                        // "Example.com" and "example.com" do not match here.
                        bool exactMatch = value == foundString;
                        if (exactMatch)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
