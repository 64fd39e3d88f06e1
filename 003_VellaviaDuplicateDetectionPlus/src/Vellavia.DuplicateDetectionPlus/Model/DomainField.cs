/*
 * Wraps one domain field configuration record and reads its settings from the entity's attributes
 * on each access. GetDomainFields queries the active configurations of one entity and requests the
 * EntityAttributes columns that the properties read. Extract turns an email or website value into
 * the domain that is compared.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.Model
{
    /// <summary>A field holding an email address or a website, and the field that holds its standardised domain</summary>
    public class DomainField
    {
        public const string ConfigEntityName = "vellavia_domainfield";
        public static readonly string[] EntityAttributes =
        {
            "vellavia_entityname", "vellavia_attributename", "vellavia_standardizedattributename", "vellavia_excludetld", "statuscode"
        };

        private readonly Entity _entity;

        public DomainField(Entity entity)
        {
            _entity = entity;
        }

        public string AttributeName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_attributename"); }
        }

        public string StandardizedAttributeName
        {
            get { return _entity.GetAttributeValue<string>("vellavia_standardizedattributename"); }
        }

        public bool ExcludeTld
        {
            get { return _entity.GetAttributeValue<bool>("vellavia_excludetld"); }
        }

        /// <summary>
        /// Needs statuscode in the entity, which EntityAttributes requests; without it the Value
        /// access throws.
        /// </summary>
        public bool Active
        {
            get { return _entity.GetAttributeValue<OptionSetValue>("statuscode").Value == (int) DomainFieldStatus.Active; }
        }

        /// <summary>The domain of an email address or a website address, in lower case, without its top-level domain if ExcludeTld</summary>
        public string Extract(string address)
        {
            // An email keeps the part after '@'. With no '@', IndexOf gives -1, so the whole
            // website string is kept.
            var domain = address.Substring(address.IndexOf('@') + 1).Trim().ToLowerInvariant();
            var scheme = domain.IndexOf("://");
            if (scheme >= 0)
            {
                domain = domain.Substring(scheme + 3);
            }
            domain = domain.Split('/', '?', '#')[0];
            if (domain.StartsWith("www."))
            {
                domain = domain.Substring(4);
            }
            // Cuts from the last dot only when a dot follows the first character: "example.com"
            // gives "example", "mail.example.co.uk" gives "mail.example.co", and "localhost" stays
            // as it is.
            if (ExcludeTld && domain.LastIndexOf('.') > 0)
            {
                domain = domain.Substring(0, domain.LastIndexOf('.'));
            }
            return domain;
        }

        public static IEnumerable<DomainField> GetDomainFields(IOrganizationService org, string entityName)
        {
            var query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_entityname", entityName);
            // A statecode of 0 keeps only active configuration rows.
            query.AddAttributeValue("statecode", 0);
            query.ColumnSet = new ColumnSet(EntityAttributes);
            return org.RetrieveMultiple(query).Entities.Select(e => new DomainField(e));
        }
    }
}
