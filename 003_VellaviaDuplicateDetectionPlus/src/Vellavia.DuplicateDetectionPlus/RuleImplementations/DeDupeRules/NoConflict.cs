/*
 * Lets a candidate match unless both records hold a non-blank value and those values differ.
 * GetCandidateFilter stores the master's value and the target attribute in fields, and IsMatch
 * reads them for each candidate, so the two must be called on one instance in that order. When the
 * target is an active phone field, values are compared in their standardized form rather than as
 * raw text.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <summary>Allow matches unless there is a conflict in the field values (i.e. none-blank value and value do not match)</summary>
    public class NoConflict : Model.Rules.DeDupeRules.NoConflict, IDeDupeRuleImplementation
    {
        private string _targetAttributeName;
        private object _value;

        /// <inheritdoc />
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName) => new[] { BaseFieldName };

        /// <inheritdoc />
        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName) => new[] { MatchingFieldName };

        /// <inheritdoc />
        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            _value = null;
            columnset = new string[0];
            // When the master value is missing or blank, the method returns null with an empty
            // columnset. IsMatch then accepts every candidate, because _value is null or empty.
            if (!masterRecord.Contains(BaseFieldName)) return null;
            _value = masterRecord[BaseFieldName];
            if (_value == null || _value as string == string.Empty) return null;
            _targetAttributeName = string.IsNullOrEmpty(MatchingFieldName) ? BaseFieldName : MatchingFieldName;

            if (_value is string stringValue)
            {
                // Standardize the phone number variables
                var otherField = PhoneNumberField.GetPhoneNumberField(org, targetEntityName, _targetAttributeName);
                // With an active phone field on the target, the query switches to its standardized
                // attribute. The master value is formatted with the master's own phone field if it
                // has one, otherwise with the target's.
                if (otherField?.Active ?? false)
                {
                    _targetAttributeName = otherField.StandardizedAttributeName;
                    var thisField = PhoneNumberField.GetPhoneNumberField(org, masterRecord.LogicalName, BaseFieldName);
                    string formattedValue;
                    (thisField ?? otherField).Format(stringValue, out formattedValue);
                    _value = formattedValue;
                }
            }

            FilterExpression filter;
            // The Or filter admits candidates whose target value is blank or equal to the master's
            // value.
            filter = new FilterExpression
            {
                FilterOperator = LogicalOperator.Or,
                Conditions =
                        {
                            new ConditionExpression(_targetAttributeName, ConditionOperator.Null),
                            new ConditionExpression(_targetAttributeName, ConditionOperator.Equal, _value)
                        }
            };
            columnset = new[] { _targetAttributeName };
            return filter;
        }

        /// <inheritdoc />
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            if (_value == null || _value as string == string.Empty) return true;
            candidateRecord.Attributes.TryGetValue(_targetAttributeName, out var candidateValue);
            // A blank candidate value cannot conflict, so it matches.
            if (candidateValue == null || candidateValue as string == string.Empty) return true;
            if (!(_value is string)) return _value.Equals(candidateValue);
            // Strings compare ordinally and ignore case, so "ABC" and "abc" match.
            return ((string)_value).Equals(candidateValue as string, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
