/*
 * Implements a duplicate rule that compares a field with a fixed configured value, on the master
 * record, the candidate, or both. GetCandidateFilter parses the configured text with the
 * attribute's metadata into _parsedValue, turns it into query conditions, and short-circuits when
 * the master already fails; IsMatch then reuses _parsedValue, so it depends on GetCandidateFilter
 * having run first. Invert flips every comparison, including those against empty values.
 */
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    internal class StaticValue : Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules.StaticValue, IDeDupeRuleImplementation
    {
        /// <summary>
        /// Typed form of FieldValue, set by GetCandidateFilter and read by both IsMatch overloads;
        /// null stands for an empty configured value.
        /// </summary>
        private object _parsedValue;

        /// <summary>
        /// An empty FieldValue means "field is empty", so it becomes null instead of being parsed.
        /// </summary>
        private void ParseValue(MetadataCache metadataCache, string targetEntityName, string attributeName)
        {
            if (string.IsNullOrEmpty(FieldValue))
            {
                _parsedValue = null;
                return;
            }

            _parsedValue = metadataCache.GetEntityMetadata(targetEntityName).GetAttribute(attributeName).ParseValue(FieldValue);
        }

        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            if (!string.IsNullOrEmpty(BaseFieldName))
            {
                return new[] { BaseFieldName };
            }

            return new string[0];
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            if (!string.IsNullOrEmpty(MatchingFieldName))
            {
                return new[] { MatchingFieldName };
            }

            return new string[0];
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // Turning an empty string into null lets the "MatchingFieldName ?? BaseFieldName"
            // expressions below fall back to the base field.
            if (MatchingFieldName == string.Empty)
            {
                MatchingFieldName = null;
            }

            // The candidate columns needed by IsMatch: the matching field, or the base field when
            // both records are of the same entity, otherwise none.
            if (!string.IsNullOrEmpty(MatchingFieldName))
            {
                columnset = new[] { MatchingFieldName };
            }
            else if (targetEntityName == masterRecord.LogicalName)
            {
                columnset = new[] { BaseFieldName };
            }
            else
            {
                columnset = new string[0];
            }

            // The value is parsed with the base field's metadata whenever a base field exists,
            // else with the matching field's metadata on the target entity.
            if (!string.IsNullOrEmpty(BaseFieldName))
            {
                ParseValue(metadataCache, masterRecord.LogicalName, BaseFieldName);
            }
            else
            {
                ParseValue(metadataCache, targetEntityName, MatchingFieldName);
            }

            // If the master itself fails the condition no candidate can match, so the
            // contradiction filter is returned.
            if (!string.IsNullOrEmpty(BaseFieldName) && !IsMatch(masterRecord, BaseFieldName))
            {
                return DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
            }

            var filter = new FilterExpression();
            // When only a base field exists and the target is a different entity, the filter stays
            // empty and adds no restriction on candidates.
            if (!string.IsNullOrEmpty(MatchingFieldName) || targetEntityName == masterRecord.LogicalName)
            {
                // Inverted, a null value means "has any value", and a non-null value means
                // "different or empty".
                if (Invert)
                {
                    if (_parsedValue == null)
                    {
                        filter.AddCondition(MatchingFieldName ?? BaseFieldName, ConditionOperator.NotNull);
                    }
                    else
                    {
                        // The extra Null condition makes records with no value count as differing
                        // from the configured value as well.
                        filter.FilterOperator = LogicalOperator.Or;
                        filter.AddCondition(MatchingFieldName ?? BaseFieldName, ConditionOperator.NotEqual, _parsedValue);
                        filter.AddCondition(MatchingFieldName ?? BaseFieldName, ConditionOperator.Null);
                    }
                }
                else
                {
                    if (_parsedValue == null)
                    {
                        filter.AddCondition(MatchingFieldName ?? BaseFieldName, ConditionOperator.Null);
                    }
                    else
                    {
                        filter.AddCondition(MatchingFieldName ?? BaseFieldName, ConditionOperator.Equal, _parsedValue);
                    }
                }
            }
            return filter;
        }

        /// <summary>
        /// Requires the master's base field to pass, the candidate's matching field to pass, and,
        /// for records of the same entity, the candidate's base field to pass too.
        /// </summary>
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            if (!string.IsNullOrEmpty(BaseFieldName) && !IsMatch(masterRecord, BaseFieldName))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(MatchingFieldName) && !IsMatch(candidateRecord, MatchingFieldName))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(BaseFieldName) && masterRecord.LogicalName == candidateRecord.LogicalName && !IsMatch(candidateRecord, BaseFieldName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both empty gives !Invert; exactly one empty gives Invert; otherwise strings compare
        /// case-insensitively and other types use Equals, with Invert flipping the result. For
        /// example FieldValue "Active" and a candidate value "ACTIVE" give true, or false when
        /// inverted.
        /// </summary>
        private bool IsMatch(Entity candidateRecord, string attributeName)
        {
            // GetAttributeValue returns null for an attribute that is absent, so a missing field
            // is treated as empty.
            if (_parsedValue == null && candidateRecord.GetAttributeValue<object>(attributeName) == null)
            {
                return !Invert;
            }
            else if (_parsedValue == null || candidateRecord.GetAttributeValue<object>(attributeName) == null)
            {
                return Invert;
            }

            // This point is reached only with a non-null value, so candidateValue is set here.
            candidateRecord.Attributes.TryGetValue(attributeName, out object candidateValue);

            Type type = candidateValue.GetType();
            bool match;
            if (type == typeof(string))
            {
                match = ((string)candidateValue).Equals((string)_parsedValue, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                match = candidateValue.Equals(_parsedValue);
            }
            if (Invert)
            {
                match = !match;
            }
            return match;
        }
    }
}
