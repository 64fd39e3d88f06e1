/*
 * Maps Dynamics 365 attribute metadata to CLR types and turns text into values of those types.
 * GetAttributeType and ParseValue each test AttributeTypeName against the same run of known types,
 * and each throws NotSupportedException for any other type. ParseValue calls GetAttributeType only
 * for multi-select option sets, to build their collection. Several ParseValue branches read
 * settings from the typed metadata subclass, clamping or cutting input to its limits or resolving
 * labels to option values.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;


namespace Vellavia.Utilities.D365.Metadata {
    public static class AttributeMetadataExtensions {
        /// <summary>
        /// Returns the CLR type that an attribute's values take. For example, picklist, state and
        /// status all map to OptionSetValue, and entity name, memo and string all map to string.
        /// Customer, lookup and owner attributes all map to EntityReference.
        /// </summary>
        public static Type GetAttributeType(this AttributeMetadata attr) {
            if (attr.AttributeTypeName == null) {
                throw new ArgumentOutOfRangeException(nameof(attr), "Attribute type must not be null");
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.BigIntType) {
                return typeof(long);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.BooleanType) {
                return typeof(bool);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.CustomerType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.LookupType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.OwnerType) {
                return typeof(EntityReference);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DateTimeType) {
                return typeof(DateTime);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DecimalType) {
                return typeof(decimal);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DoubleType) {
                return typeof(double);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.EntityNameType) {
                return typeof(string);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.IntegerType) {
                return typeof(int);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.ManagedPropertyType) {
                return typeof(BooleanManagedProperty);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.MemoType) {
                return typeof(string);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.MoneyType) {
                return typeof(Money);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.PicklistType) {
                return typeof(OptionSetValue);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.StateType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.StatusType) {
                return typeof(OptionSetValue);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.StringType) {
                return typeof(string);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.UniqueidentifierType) {
                return typeof(Guid);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.ImageType) {
                return typeof(byte[]);
            }

            // Multi-select option sets are matched by a type name cast from a string. Their
            // collection type is looked up by name in the assembly that holds OptionSetValue.
            if (attr.AttributeTypeName == (AttributeTypeDisplayName)"MultiSelectPicklistType") {
                return typeof(OptionSetValue).Assembly
                                             .GetType("Microsoft.Xrm.Sdk.OptionSetValueCollection");
            }

            throw new NotSupportedException(@"Unknown attribute type """ + attr.AttributeTypeName.Value + "\"");
        }

        /// <summary>
        /// Converts text to a value of the type GetAttributeType names. Null or empty text yields
        /// null before the type is checked, so a missing type does not throw in that case. Numeric
        /// and date parsing use the current culture and throw on malformed text.
        /// </summary>
        public static object ParseValue(this AttributeMetadata attr, string value) {
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            if (attr.AttributeTypeName == null) {
                throw new ArgumentOutOfRangeException(nameof(attr), "Attribute type must not be null");
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.BigIntType) {
                return long.Parse(value);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.BooleanType) {
                // Checked in turn: anything bool.TryParse accepts, then the attribute's
                // user-localized false and true labels, then "0" and "1". Any other text throws.
                if (bool.TryParse(value, out var v)) {
                    return v;
                }

                if (value == ((BooleanAttributeMetadata)attr).OptionSet.FalseOption.Label.UserLocalizedLabel.Label) {
                    return false;
                }

                if (value == ((BooleanAttributeMetadata)attr).OptionSet.TrueOption.Label.UserLocalizedLabel.Label) {
                    return true;
                }

                if (value == "0") {
                    return false;
                }

                if (value == "1") {
                    return true;
                }

                throw new ArgumentOutOfRangeException(nameof(value), "Unable to parse boolean value '" + value + "'");
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.CustomerType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.LookupType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.OwnerType) {
                // Text is either a bare GUID, taken as pointing at the first target entity, or
                // "entity,guid". For example, "contact,<guid>" splits into two parts and gives
                // type contact. Any parts after the second are ignored.
                var refData = value.Split(',');
                string type;
                string id;
                if (refData.Length == 1) {
                    type = ((LookupAttributeMetadata)attr).Targets[0];
                    id = value;
                } else {
                    type = refData[0];
                    id = refData[1];
                }

                return new EntityReference(type, Guid.Parse(id));
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DateTimeType) {
                var parsedDate = DateTime.Parse(value);

                // Dates before 1 January 1900 are raised to that date; later dates return
                // unchanged.
                if (parsedDate < new DateTime(1900, 1, 1)) {
                    return new DateTime(1900, 1, 1);
                }

                return parsedDate;
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DecimalType) {
                // AllowExponent lets text like "1.5E3" parse to 1500.
                return decimal.Parse(value, NumberStyles.Number | NumberStyles.AllowExponent);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.DoubleType) {
                return double.Parse(value);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.EntityNameType) {
                return value;
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.IntegerType) {
                return int.Parse(value);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.ManagedPropertyType) {
                return new BooleanManagedProperty(bool.Parse(value));
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.MemoType) {
                // Memo values longer than MaxLength are cut to their first MaxLength characters,
                // so MaxLength 5 turns "abcdefg" into "abcde". If there is no limit, nothing is
                // cut.
                var maxLength = ((MemoAttributeMetadata)attr).MaxLength;
                if (maxLength.HasValue && maxLength.Value < value.Length) {
                    return value.Substring(0, maxLength.Value);
                }

                return value;
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.MoneyType) {
                var v = decimal.Parse(value, NumberStyles.Number | NumberStyles.AllowExponent);
                var min = ((MoneyAttributeMetadata) attr).MinValue;
                var max = ((MoneyAttributeMetadata) attr).MaxValue;

                // The parsed amount is clamped to the attribute's range: below MinValue it becomes
                // MinValue, otherwise above MaxValue it becomes MaxValue. For example, with min 0
                // and max 100, "-5" gives Money(0) and "250" gives Money(100).
                if (min.HasValue && (decimal)min.Value > v) {
                    v = (decimal) min.Value;
                }
                else if (max.HasValue && (decimal)max.Value < v) {
                    v = (decimal) max.Value;
                }

                return new Money(v);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.PicklistType) {
                // Digits are taken as the option value; other text must exactly equal an option's
                // user-localized label. First throws if no label matches. If the matched option
                // has no value, v keeps the 0 that the failed TryParse left.
                if (!int.TryParse(value, out var v)) {
                    var o = ((PicklistAttributeMetadata)attr).OptionSet.Options.First(t => t.Label.UserLocalizedLabel.Label == value);

                    if (o.Value.HasValue) {
                        v = o.Value.Value;
                    }
                }

                return new OptionSetValue(v);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.StateType ||
                attr.AttributeTypeName == AttributeTypeDisplayName.StatusType) {
                // State and status accept only numeric option values, not labels.
                return new OptionSetValue(int.Parse(value));
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.StringType) {
                // The same MaxLength truncation as for memo values, read from the string metadata.
                var maxLength = ((StringAttributeMetadata)attr).MaxLength;
                if (maxLength.HasValue && maxLength.Value < value.Length) {
                    return value.Substring(0, maxLength.Value);
                }

                return value;
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.UniqueidentifierType) {
                return Guid.Parse(value);
            }

            if (attr.AttributeTypeName == AttributeTypeDisplayName.ImageType) {
                // Image text must be Base64; the decoded bytes are returned.
                return Convert.FromBase64String(value);
            }

            if (attr.AttributeTypeName == (AttributeTypeDisplayName)"MultiSelectPicklistType") {
                // Comma-separated integers such as "1,3" become OptionSetValues 1 and 3. The list
                // is passed as the constructor argument of the collection type from
                // GetAttributeType.
                var options = value.Split(',').Select(int.Parse).Select(v => new OptionSetValue(v)).ToList();
                return Activator.CreateInstance(attr.GetAttributeType(), options);
            }

            throw new NotSupportedException(@"Unable to parse """ + attr.AttributeTypeName.Value + "\" attributes");
        }
    }
}
