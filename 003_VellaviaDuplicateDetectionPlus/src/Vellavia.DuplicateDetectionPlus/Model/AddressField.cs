/*
 * Wraps one vellavia_addressfield configuration record. From it the class reads the names of the
 * address attributes on a target entity and the names of the attributes that take standardized
 * parts. GetAddressFields queries the records for an entity, and each wrapper reads and writes its
 * Entity directly, holding no other state.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.Model
{
    public class AddressField
    {
        /// <summary>
        /// Order matters: AttributeNames follows this array, and AddressAttributeNames takes its
        /// first six entries, street1 to postalcode, which leaves country out.
        /// </summary>
        public static readonly string[] ConfigAttributes = { "vellavia_street1", "vellavia_street2", "vellavia_street3", "vellavia_city", "vellavia_stateorprovince", "vellavia_postalcode", "vellavia_country" };
        /// <summary>
        /// Each suffix is lower-cased and appended to the configured prefix in
        /// StandardizedAttributeNames, which gives fifteen attribute names in this order.
        /// </summary>
        public static readonly string[] StandardizedAttributeSuffixes = { "Dpt", "Org", "Sub", "BNa", "BNu", "Pob", "DTh", "Tho", "Ddl", "Dlo", "Loc", "Cnt", "Pco", "Dps", "Cou" };

        public const string ConfigEntityName = "vellavia_addressfield";
        public static readonly string[] EntityAttributes =
        {
            "vellavia_entityname", "vellavia_country", "vellavia_standardizedattributenameprefix", "vellavia_defaultcountrycode", "vellavia_standardize",
            "statuscode", "vellavia_street1", "vellavia_street2", "vellavia_street3", "vellavia_city", "vellavia_stateorprovince", "vellavia_postalcode", "vellavia_country"
        };

        private readonly Entity _entity;

        public AddressField(Entity entity)
        {
            _entity = entity;
        }

        public string EntityName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_entityname"); }
            set { _entity["vellavia_entityname"] = value; }
        }

        public string[] AttributeNames
        {
            // Each config column holds an attribute name on the target entity, and unset columns
            // give null entries, so the array always has seven items.
            get { return ConfigAttributes.Select(a => _entity.GetAttributeValue<string>(a)).ToArray(); }
        }

        public string[] AddressAttributeNames
        {
            get { return AttributeNames.Take(6).ToArray(); }
        }

        public string CountryAttributeName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_country"); }
        }

        public string[] StandardizedAttributeNames
        {
            // For a prefix of "addr", the first name is "vellavia_addrdpt". Only the suffix is
            // lower-cased, and a null prefix yields "vellavia_dpt".
            get { return StandardizedAttributeSuffixes.Select(suffix => "vellavia_" + _entity.GetAttributeValue<string>("vellavia_standardizedattributenameprefix") + suffix.ToLower()).ToArray(); }
        }

        public string DefaultCountryCode
        {
            get { return _entity.GetAttributeValue<string>("vellavia_defaultcountrycode"); }
            set { _entity["vellavia_defaultcountrycode"] = value; }
        }

        public bool Standardize
        {
            get { return _entity.GetAttributeValue<bool>("vellavia_standardize"); }
            set { _entity["vellavia_standardize"] = value; }
        }

        public bool Active
        {
            // Needs statuscode to be loaded, as GetAddressFields does; when it is absent the
            // OptionSetValue is null and .Value throws.
            get { return _entity.GetAttributeValue<OptionSetValue>("statuscode").Value == (int) AddressFieldStatus.Active; }
        }

        public static IEnumerable<AddressField> GetAddressFields(IOrganizationService org, string entityName)
        {
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            query.AddAttributeValue("statecode", 0);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            // The query runs now, but the wrappers are built lazily each time the result is
            // enumerated.
            return org.RetrieveMultiple(query).Entities.Select(e => new AddressField(e));
        }
    }
}
