/*
 * Wraps one vellavia_companynamefield record that describes how a company-name attribute on an
 * entity is parsed and matched, and builds a CompaniesHouseName from those settings. The option
 * enums are kept as their ToString text. GetCompanyNameField therefore finds the record for a
 * CHName rule by comparing the rule's options, as strings, with what the setters stored.
 */
using Vellavia.Address.Core;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.Model
{
    public class CompanyNameField
    {
        public const string ConfigEntityName = "vellavia_companynamefield";
        public static readonly string[] EntityAttributes =
        {
            "vellavia_entityname", "vellavia_attributename", "vellavia_standardizedattributename", "vellavia_parseoptions", "vellavia_matchoptions", "vellavia_ignorespaces", "statuscode"
        };

        private readonly Entity _entity;

        public CompanyNameField(Entity entity)
        {
            _entity = entity;
        }

        public Guid Id
        {
            get { return _entity.Id; }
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

        public CompaniesHouseNameParseOptions ParseOptions
        {
            // Enum.Parse reverses the setter's ToString, including comma-separated combined names;
            // a missing value makes Enum.Parse throw ArgumentNullException.
            get { return (CompaniesHouseNameParseOptions) Enum.Parse(typeof(CompaniesHouseNameParseOptions), _entity.GetAttributeValue<string>("vellavia_parseoptions")); }
            set { _entity["vellavia_parseoptions"] = value.ToString(); }
        }

        public CompaniesHouseNameMatchOptions MatchOptions
        {
            get { return (CompaniesHouseNameMatchOptions)Enum.Parse(typeof(CompaniesHouseNameMatchOptions), _entity.GetAttributeValue<string>("vellavia_matchoptions")); }
            set { _entity["vellavia_matchoptions"] = value.ToString(); }
        }

        public bool IgnoreSpaces
        {
            get { return _entity.GetAttributeValue<bool>("vellavia_ignorespaces"); }
            set { _entity["vellavia_ignorespaces"] = value; }
        }

        public bool Active
        {
            // Requires statuscode to be loaded; a missing value leaves a null OptionSetValue, and
            // .Value throws.
            get { return _entity.GetAttributeValue<OptionSetValue>("statuscode").Value == (int) CompanyNameFieldStatus.Active; }
        }

        public CompaniesHouseName Parse(string companyName)
        {
            // Re-reads and re-parses all three settings from the entity on each call.
            return new CompaniesHouseName(companyName, IgnoreSpaces, MatchOptions, ParseOptions);
        }

        public static CompanyNameField GetCompanyNameField(IOrganizationService org, string entityName, CHName rule, string attributeName)
        {
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            query.AddAttributeValue("vellavia_attributename", attributeName);
            // Options are matched as ToString text, so a record only matches if it was written in
            // the same form the setters use; a rule whose options no record stores gets null.
            query.AddAttributeValue("vellavia_parseoptions", rule.ParseOptions.ToString());
            query.AddAttributeValue("vellavia_matchoptions", rule.MatchOptions.ToString());
            query.AddAttributeValue("vellavia_ignorespaces", rule.IgnoreSpaces);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            // SingleOrDefault returns null when nothing matches and throws if more than one record
            // shares these five values. No statecode filter is applied, so records in any state
            // are found.
            var entity = org.RetrieveMultiple(query).Entities.SingleOrDefault();
            if (entity == null)
            {
                return null;
            }
            return new CompanyNameField(entity);
        }

        public static IEnumerable<CompanyNameField> GetCompanyNameFields(IOrganizationService org, string entityName)
        {
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            // Returns records for the entity in any state, wrapped lazily over the retrieved
            // collection.
            return org.RetrieveMultiple(query).Entities.Select(e => new CompanyNameField(e));
        }
    }
}
