using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.D365.Metadata;
using Vellavia.Utilities.Common;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <summary>
    /// Stateful: GetCandidateFilter sets _targetAttributeName, _value and _stringValues for the
    /// IsMatch calls that follow it on the same master.
    /// </summary>
    public class ExactMatch : Model.Rules.DeDupeRules.ExactMatch, IDeDupeRuleImplementation
    {
        private string _targetAttributeName;
        private object _value;
        private string[] _stringValues;

        /// <inheritdoc />
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName) => new[] { BaseFieldName };

        /// <inheritdoc />
        public string[] GetMatchingAttributeNames(IOrganizationService org, string logicalName) => new[] { MatchingFieldName };

        /// <inheritdoc />
        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // An empty MatchingFieldName means the candidate is compared on the same field as the
            // master.
            _targetAttributeName = string.IsNullOrEmpty(MatchingFieldName) ? BaseFieldName : MatchingFieldName;

            _value = null;
            _stringValues = null;
            if (masterRecord.Contains(BaseFieldName)) _value = masterRecord[BaseFieldName];

            if (_value is string stringValue)
            {
                // Standardize the phone number variables
                var otherField = PhoneNumberField.GetPhoneNumberField(org, targetEntityName, _targetAttributeName);
                // When the target is an active phone number field, the query and IsMatch use its
                // standardized column. The master value is formatted by the master's own phone
                // field if it has one, otherwise by the target's.
                if (otherField?.Active ?? false)
                {
                    _targetAttributeName = otherField.StandardizedAttributeName;
                    var thisField = PhoneNumberField.GetPhoneNumberField(org, masterRecord.LogicalName, BaseFieldName);
                    string formattedValue;
                    (thisField ?? otherField).Format(stringValue, out formattedValue);
                    _value = formattedValue;
                }
            }

            var stringValue2 = _value as string;

            // The first matching branch wins. When MisspellingRate is nonzero and no earlier
            // branch applies, the filter has no conditions. Every record is then a candidate, and
            // IsMatch applies the edit-distance test.
            var filter = new FilterExpression();
            // Standard case - null value
            if (_value == null)
            {
                // Build a condition set against null
                if (AllowBlankMatch) filter.Conditions.Add(new ConditionExpression(_targetAttributeName, ConditionOperator.Null));
                else filter = DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
            }
            // Email Generic prefix test
            else if (IgnoreEmailGenerics && stringValue2 != null && EmailUtilities.IsGeneric(stringValue2))
            {
                // With IgnoreEmailGenerics set, a generic address never finds candidates.
                filter = DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
            }
            // Minimum starting characters limit
            else if (MinimumPrefixLength != null && stringValue2 != null && stringValue2.Length >= MinimumPrefixLength.Value)
            {
                var prefix = stringValue2.Substring(0, MinimumPrefixLength.Value);
                filter.Conditions.Add(new ConditionExpression(_targetAttributeName, ConditionOperator.BeginsWith, prefix));
            }
            // If there is a string value, but we don't know how to mispell it, we will just check for exact equality, or deal with the
            // complexity of how to spell this field to [currently] just emails.
            else if (stringValue2 != null && MisspellingRate == 0)
            {
                // Each returned alternative becomes an OR'd equality, so a candidate holding any
                // one of them is found.
                _stringValues = EmailUtilities.GetAlternativeEmails(stringValue2, true).ToArray();
                // Simple equality test or multiple choice
                filter = new FilterExpression { FilterOperator = LogicalOperator.Or };
                foreach(var option in _stringValues) filter.Conditions.Add(new ConditionExpression(_targetAttributeName, ConditionOperator.Equal, option));
            }
            // Else we don't know what do to with other types, so check they are equal
            else if (MisspellingRate == 0)
            {
                // Non-string values are matched by plain equality.
                filter.Conditions.Add(new ConditionExpression(_targetAttributeName, ConditionOperator.Equal, _value));
            }
            // Neither of the other two options above are true
            // We will check for a match during evaluation

            // If not previously, create a string array of values to check for a match
            if (_stringValues == null && stringValue2 != null) _stringValues = new [] { stringValue2 };

            // IsMatch reads only this column from the candidates.
            columnset = new[] { _targetAttributeName };
            return filter;
        }

        /// <inheritdoc />
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            candidateRecord.Attributes.TryGetValue(_targetAttributeName, out var candidateValue);
            // Two blanks match only when AllowBlankMatch is set. A single blank never matches.
            if (_value == null && candidateValue == null) return AllowBlankMatch; // Default is to not allow nulls to join to null
            if (_value == null || candidateValue == null) return false;
            // Else we do have string values
            if (_stringValues != null)
            {
                // This assumes the candidate column holds a string whenever the master value did.
                var candidateString = (string)candidateValue;

                // See if the reason that the find was successful is genericness - in which case - fail to match
                if (IgnoreEmailGenerics && (EmailUtilities.IsGeneric(_stringValues[0]) || EmailUtilities.IsGeneric(candidateString))) return false;

                // See if the minimum length is set or that the other value is matchable with less than the minimum - if so the minimum must be correct
                if (MinimumPrefixLength != null && _stringValues[0].Length >= MinimumPrefixLength.Value)
                {
                    // The prefix is compared ignoring case. With no misspelling allowance, a
                    // matching prefix is enough.
                    var prefix = _stringValues[0].Substring(0, MinimumPrefixLength.Value);
                    if (!candidateString.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase)) return false;
                    if (MisspellingRate == 0) return true;
                }
                if (MisspellingRate == 0)
                {
                    // Both sides are expanded into alternatives, and any pair equal ignoring case
                    // is a match.
                    var simpleEqual = EmailUtilities.GetAlternativeEmails(candidateString, true);
                    return _stringValues
                        .SelectMany(v => simpleEqual, (v, c) => new {v, c})
                        .Where(a => a.v.Equals(a.c, System.StringComparison.OrdinalIgnoreCase))
                        .Select(a => a.v).Any();
                }
                // This is the allowed edit distance. For example, a 20-character value with
                // MisspellingRate 10 allows 2 edits.
                var ratio = _stringValues[0].Length * MisspellingRate / 100;
                StringInstructions breakdown;
                return Utilities.Common.Levenshtein.Compare(_stringValues[0], candidateString, System.StringComparer.OrdinalIgnoreCase, out breakdown) <= ratio;
            }
            {
                // Non-string values must be equal by object Equals.
                return _value.Equals(candidateValue);
            }
        }
    }
}
