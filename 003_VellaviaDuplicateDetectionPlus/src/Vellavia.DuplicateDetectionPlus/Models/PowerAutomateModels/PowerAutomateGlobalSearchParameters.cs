/*
 * Bundles a rule set id, an entity logical name, field mappings and a string-keyed map of dirty
 * fields; every setter is internal to this assembly.
 */
using System.Collections.Generic;
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;

namespace Vellavia.DuplicateDetectionPlus.Models.PowerAutomateModels
{
    public class PowerAutomateGlobalSearchParameters
    {
        public string RuleSetId { get; internal set; }
        public string LogicalName { get; internal set; }
        public SearchFieldMapping[] FieldMappings { get; internal set; }
        public Dictionary<string, string> DirtyFields { get; internal set; }
    }
}
