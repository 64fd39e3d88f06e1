/*
 * Reads the merge settings stored for one entity type and falls back to fixed defaults for any
 * setting that has no record or no value.
 */
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus.Models
{
    internal class EntityMergeConfiguration
    {
        private const string ConfigEntityName = "vellavia_entitymergeconfiguration";

        private const string MasterSelectionRuleAttribute = "vellavia_masterselectionrule";
        private const string DefaultMasterSelectionRule = "createdon ASC";

        private const string ShowOtherFieldsAttribute = "vellavia_showotherfields";
        private const bool DefaultShowOtherFields = true;

        private const string ExtensionLookupFieldAttribute = "vellavia_extensionlookupfield";

        public EntityMergeConfiguration(IOrganizationService org, string logicalName) : this(LoadConfig(org, logicalName))
        {
        }

        private static Entity LoadConfig(IOrganizationService org, string logicalName)
        {
            QueryByAttribute query = new QueryByAttribute(ConfigEntityName);
            query.AddAttributeValue("vellavia_name", logicalName);
            query.ColumnSet = new ColumnSet(MasterSelectionRuleAttribute, ShowOtherFieldsAttribute, ExtensionLookupFieldAttribute);

            // SingleOrDefault returns null when no record matches and throws when more than one
            // record has the same name.
            return org.RetrieveMultiple(query).Entities.SingleOrDefault();
        }

        /// <summary>
        /// A null config gives all defaults: for an entity with no record the rule is createdon
        /// ASC, other fields are shown and no extension lookup field is set.
        /// </summary>
        private EntityMergeConfiguration(Entity config)
        {
            MasterSelectionRule = config?.GetAttributeValue<string>(MasterSelectionRuleAttribute) ?? DefaultMasterSelectionRule;
            // Read as a nullable bool so that an empty field falls back to true rather than false.
            ShowOtherFields = config?.GetAttributeValue<bool?>(ShowOtherFieldsAttribute) ?? DefaultShowOtherFields;
            ExtensionLookupField = config?.GetAttributeValue<string>(ExtensionLookupFieldAttribute);
        }

        public string MasterSelectionRule { get; }
        public bool ShowOtherFields { get; }
        public string ExtensionLookupField { get; }
    }
}
