/*
 * Wraps one vellavia_phonenumberfield record that holds a phone attribute's default country code
 * and formatting choices, and Format applies them to a number. Format parses the input with
 * TelephoneNumber and returns an international form through its out parameter. It then picks a
 * display format by checking whether the parsed country matches the default code. The static
 * lookups read active config records for an entity, but once test fields have been set they search
 * that array instead and do not query the service.
 */
using Vellavia.Utilities.International;
using Vellavia.Utilities.Telephone;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.Model
{
    public class PhoneNumberField
    {
        public const string ConfigEntityName = "vellavia_phonenumberfield";
        public static readonly string[] EntityAttributes =
        {
            "vellavia_entityname", "vellavia_attributename", "vellavia_standardizedattributename", "vellavia_defaultcountrycode", "vellavia_currentcountryformattype",
            "vellavia_defaultformattype", "vellavia_formatpunctuation", "statuscode"
        };

        private readonly Entity _entity;
        /// <summary>
        /// Shared by every instance and thread; while it is non-null it replaces the service
        /// queries in both lookup methods.
        /// </summary>
        private static PhoneNumberField[] _testFields;

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from callers built without DEBUG, so
        /// in those builds _testFields stays null.
        /// </summary>
        [Conditional("DEBUG")]
        public static void SetTestFields(PhoneNumberField[] fields)
        {
            _testFields = fields;
        }

        public PhoneNumberField(Entity entity)
        {
            _entity = entity;
        }

        public string EntityName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_entityname"); }
            set { _entity["vellavia_entityname"] = value; }
        }

        public string AttributeName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_attributename"); }
            set { _entity["vellavia_attributename"] = value; }
        }

        public string StandardizedAttributeName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_standardizedattributename"); }
            set { _entity["vellavia_standardizedattributename"] = value; }
        }

        public int DefaultCountryCode
        {
            // An int, so an unset value reads as 0, and Format then uses "0" as the default code.
            get { return _entity.GetAttributeValue<int>("vellavia_defaultcountrycode"); }
            set { _entity["vellavia_defaultcountrycode"] = value; }
        }

        public TelephoneNumberFormat CurrentCountryFormat
        {
            // Casts the stored option value straight to the enum; a missing attribute makes .Value
            // throw.
            get { return (TelephoneNumberFormat) _entity.GetAttributeValue<OptionSetValue>("vellavia_currentcountryformattype").Value; }
            set { _entity["vellavia_currentcountryformattype"] = new OptionSetValue((int) value); }
        }

        public TelephoneNumberFormat DefaultFormat
        {
            get { return (TelephoneNumberFormat) _entity.GetAttributeValue<OptionSetValue>("vellavia_defaultformattype").Value; }
            set { _entity["vellavia_defaultformattype"] = new OptionSetValue((int) value); }
        }
        

        public bool FormatPunctuation
        {
            get { return _entity.GetAttributeValue<bool>("vellavia_formatpunctuation"); }
            set { _entity["vellavia_formatpunctuation"] = value; }
        }

        public bool Active
        {
            get { return _entity.GetAttributeValue<OptionSetValue>("statuscode").Value == (int) PhoneNumberFieldStatus.Active; }
        }

        public string Format(string phoneNumber, out string standardized)
        {
            var defaultCountryCode = DefaultCountryCode;
            var defaultCountryCodeString = defaultCountryCode.ToString();
            var telephone = new TelephoneNumber(phoneNumber, defaultCountryCodeString);
            // standardized is always the international form, even when the method returns the
            // input unchanged.
            standardized = telephone.ToString(TelNoFormatOptions.International);
            var countryDetails = telephone.Country;
            // The ?. and == true make a null dialing code count as no match. For example, a
            // default of 44 with a parsed code containing "44" uses CurrentCountryFormat;
            // otherwise DefaultFormat applies.
            var useCurrentFormatting = countryDetails != null && countryDetails.InternationalDialingCode?.Contains(defaultCountryCodeString) == true;
            var format = useCurrentFormatting ? this.CurrentCountryFormat : this.DefaultFormat;
            // None means the caller's text is returned exactly as given.
            if (format == TelephoneNumberFormat.None)
            {
                return phoneNumber;
            }
            var options = TelNoFormatOptions.None;
            // A format value that is not listed leaves options at None before punctuation is
            // considered.
            switch (format)
            {
                case TelephoneNumberFormat.Local:
                    options |= TelNoFormatOptions.Local;
                    break;
                case TelephoneNumberFormat.National:
                    options |= TelNoFormatOptions.National;
                    break;
                case TelephoneNumberFormat.International:
                    options |= TelNoFormatOptions.International;
                    break;
            }
            if (FormatPunctuation)
            {
                // UseNationalFormatting is OR'd onto the chosen base option rather than replacing
                // it.
                options |= TelNoFormatOptions.UseNationalFormatting;
            }
            return telephone.ToString(options);
        }

        public static PhoneNumberField GetPhoneNumberField(IOrganizationService org, string entityName, string attributeName)
        {
            if (_testFields != null)
            {
                // The test path skips the state filter; SingleOrDefault, here and below, throws
                // when more than one field matches.
                return _testFields.SingleOrDefault(f => f.EntityName == entityName && f.AttributeName == attributeName);
            }
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            query.AddAttributeValue("vellavia_attributename", attributeName);
            query.AddAttributeValue("statecode", 0);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            // Null when no active record matches, so callers must handle a field with no
            // configuration.
            var entity = org.RetrieveMultiple(query).Entities.SingleOrDefault();
            if (entity == null)
            {
                return null;
            }
            return new PhoneNumberField(entity);
        }

        public static IEnumerable<PhoneNumberField> GetPhoneNumberFields(IOrganizationService org, string entityName)
        {
            if (_testFields != null)
            {
                return _testFields.Where(f => f.EntityName == entityName);
            }
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            query.AddAttributeValue("statecode", 0);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            // The query runs now; wrappers are created lazily on each enumeration.
            return org.RetrieveMultiple(query).Entities.Select(e => new PhoneNumberField(e));
        }
    }
}
