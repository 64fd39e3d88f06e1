/*
 * Implements a duplicate rule that matches when any value from several master fields equals any of
 * several target fields, adding email variants and formatted phone numbers. GetCandidateFilter
 * builds an OR query filter and saves the search values and the queried field names in instance
 * fields; IsMatch then checks each candidate against that saved state. GetCandidateFilter must
 * therefore run first on the same instance before IsMatch is used for the same master record.
 */
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.D365.Metadata;
using Vellavia.Utilities.Common;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    public class MultiField : Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules.MultiField, IDeDupeRuleImplementation
    {
        /// <summary>
        /// Field names written by GetCandidateFilter and also returned to the caller as the column
        /// set.
        /// </summary>
        private string[] _targetAttributeNames;
        /// <summary>
        /// Search values collected by GetCandidateFilter, including email and phone variants, and
        /// read by IsMatch.
        /// </summary>
        private object[] _values;

        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return BaseFieldNames;
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            return MatchingFieldNames;
        }

        /// <summary>
        /// Builds an OR filter where every condition is field equals value on the target entity,
        /// keeping only values whose runtime type matches the field's attribute type.
        /// </summary>
        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            FilterExpression fe = new FilterExpression(LogicalOperator.Or);
            string[] matchingAttributeNames = MatchingFieldNames;
            // Without separate matching fields, the base field names are looked up on the target
            // entity as well.
            if (matchingAttributeNames == null || matchingAttributeNames.Length == 0)
            {
                matchingAttributeNames = BaseFieldNames;
            }
            var phoneNumberFields = PhoneNumberField.GetPhoneNumberFields(org, masterRecord.LogicalName).ToArray();
            // Phone field definitions from both entities are needed when they differ, because
            // formatting may follow either side's settings.
            if (targetEntityName != masterRecord.LogicalName)
            {
                phoneNumberFields = phoneNumberFields.Concat(PhoneNumberField.GetPhoneNumberFields(org, targetEntityName)).ToArray();
            }
            var targetAttributeNames = new HashSet<string>();
            var values = new HashSet<object>();
            var alternativePhones = new HashSet<string>();
            foreach (var baseField in BaseFieldNames)
            {
                // Missing and null base values add nothing to the search.
                if (!masterRecord.Contains(baseField))
                {
                    continue;
                }

                object value = masterRecord[baseField];
                if (value == null)
                {
                    continue;
                }

                string strValue = value as string;
                if (strValue != null)
                {
                    // Generic email addresses are left out entirely when the rule says to ignore
                    // them, including their raw value.
                    if (IgnoreEmailGenerics && EmailUtilities.IsGeneric(strValue))
                    {
                        continue;
                    }

                    // Each string is run through every phone definition that matches this base
                    // field on the master entity or any matching field on the target; the second
                    // test does not depend on the base field, so every string value is formatted
                    // that way whenever such a target field exists.
                    alternativePhones.UnionWith(phoneNumberFields.Where(p => (p.EntityName == masterRecord.LogicalName && p.AttributeName == baseField) || (p.EntityName == targetEntityName && p.AttributeName.In(matchingAttributeNames))).Select(p => { string f; p.Format(strValue, out f); return f; }));

                    foreach (string email in EmailUtilities.GetAlternativeEmails(strValue))
                    {
                        values.Add(email);
                    }
                }

                // The raw value is always added too, so non-string values such as lookups or
                // numbers still produce conditions.
                values.Add(value);
            }
            // Formatted phones join the general values, so they can also match plain fields whose
            // type is string.
            values.UnionWith(alternativePhones);

            if (values.Count > 0)
            {
                foreach (var matchingAttributeName in matchingAttributeNames)
                {
                    var type = metadataCache.GetEntityMetadata(targetEntityName).GetAttribute(matchingAttributeName).GetAttributeType();
                    // Values whose type differs from the field's type are skipped, so a string is
                    // never compared with a lookup or number field.
                    foreach (object value in values.Where(v => v.GetType() == type))
                    {
                        fe.AddCondition(matchingAttributeName, ConditionOperator.Equal, value);
                        targetAttributeNames.Add(matchingAttributeName);
                    }
                }
            }

            if (alternativePhones.Count > 0)
            {
                // Inactive phone definitions are ignored, and phones are matched on the
                // standardized column rather than the displayed one.
                foreach (var phone in phoneNumberFields.Where(p => p.EntityName == targetEntityName && p.AttributeName.In(matchingAttributeNames) && p.Active))
                {
                    foreach (var alternativePhone in alternativePhones)
                    {
                        fe.AddCondition(phone.StandardizedAttributeName, ConditionOperator.Equal, alternativePhone);
                    }
                    targetAttributeNames.Add(phone.StandardizedAttributeName);
                }
            }

            // Saved here because IsMatch has no other way to know which values and fields this
            // filter used.
            _targetAttributeNames = targetAttributeNames.ToArray();
            _values = values.ToArray();

            columnset = _targetAttributeNames;

            // With no usable values at all, the contradiction filter from DeDupeRuleHelpers is
            // returned in place of the OR filter.
            return values.Count == 0 ? DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName) : fe;
        }

        /// <summary>
        /// True as soon as any saved value equals any saved field that the candidate contains; the
        /// master record argument is not read.
        /// </summary>
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            foreach (object value in _values)
            {
                string strValue = value as string;
                foreach (string targetField in _targetAttributeNames)
                {
                    if (candidateRecord.Contains(targetField))
                    {
                        bool equals = false;
                        // A string search value is tested only against string fields on the
                        // candidate; a candidate field of another type never matches it.
                        var targetFieldValue = candidateRecord[targetField];
                        if (strValue != null)
                        {
                            string strTargetFieldValue = targetFieldValue as string;
                            if (strTargetFieldValue != null)
                            {
                                // A generic candidate email skips only this field, and the loop
                                // moves on to the next target field.
                                if (IgnoreEmailGenerics && EmailUtilities.IsGeneric(strTargetFieldValue))
                                {
                                    continue; // Ignore this email field and move on to the next field
                                }
                                // Email
                                foreach (string email in EmailUtilities.GetAlternativeEmails(strTargetFieldValue, true))
                                {
                                    // The search value is compared case-insensitively with each
                                    // variant that EmailUtilities produces from the candidate's
                                    // value.
                                    equals = strValue.Equals(email, StringComparison.OrdinalIgnoreCase);
                                    if (equals)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-email
                            equals = value.Equals(targetFieldValue);
                        }

                        if (equals)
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
