/*
 * Holds what the initialize-global-search action serializes for the configuration form: the global
 * configuration record id, its deserialized search mappings, and, per entity, rule attributes that
 * no mapping covers.
 */
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus
{
    public class GlobalSearchConfig
    {
        public Guid? GlobalId { get; set; }

        public List<Models.SearchModels.GlobalSearchMapping> GlobalSearchMappings { get; set; }

        public List<FieldMapping> UnmappedFields { get; set; }
    }

    public class FieldMapping
    {
        public FieldMapping(string entityName)
        {
            this.EntityName = entityName;
            this.AttributeNames = new List<string>();
        }

        public string EntityName { get; set; }

        public List<string> AttributeNames { get; set; }
    }
}
