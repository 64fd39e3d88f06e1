/*
 * Wraps a rule configuration record. Its definition JSON becomes a DeDupePlusRule at construction,
 * and the flag properties read the entity, with defaults for unset values.
 */
using Microsoft.Xrm.Sdk;
using System.Runtime.Serialization;
using Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Model
{
    public class DeDupePlusRules
    {
        private readonly Entity _entity;

        public DeDupePlusRules(Entity entity, SerializationBinder binder)
        {
            _entity = entity;
            var ruleJson = entity.GetAttributeValue<string>("vellavia_definition");
            if (!string.IsNullOrEmpty(ruleJson))
            {
                // TypeNameHandling.Auto lets the JSON name concrete subclasses of the abstract
                // DeDupePlusRule, and the binder maps those names to types; malformed JSON throws
                // from the constructor.
                RuleSet = JsonConvert.DeserializeObject<DeDupePlusRule>(ruleJson,
                    new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto, Binder = binder});
            }
            else
            {
                RuleSet = null;
            }
        }

        public string BaseEntityType
        {
            get { return _entity.GetAttributeValue<string>("vellavia_baseentitytype"); }
        }

        public string MatchingEntityType
        {
            get { return _entity.GetAttributeValue<string>("vellavia_matchingentitytype"); }
        }

        public bool RealTimeEnabled
        {
            // An unset value reads as true here and for GlobalSearchEnabled, but SearchAllEnabled
            // defaults to false.
            get { return _entity.GetAttributeValue<bool?>("vellavia_realtimeenabled") ?? true; }
        }

        public bool GlobalSearchEnabled
        {
            get { return _entity.GetAttributeValue<bool?>("vellavia_globalsearchenabled") ?? true; }
        }

        public bool SearchAllEnabled
        {
            get { return _entity.GetAttributeValue<bool?>("vellavia_searchallenabled") ?? false; }
        }

        public DeDupePlusRule RuleSet { get; }
    }
}
