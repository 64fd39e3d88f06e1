/*
 * Configuration shapes for global search. GlobalSearchFormat groups mappings with extra display
 * fields. SearchFieldMapping maps a name to string arrays keyed by string and defines equality by
 * Name alone. LookupPlusModel pairs entity type names with their own field mappings. Constructors
 * start every list and dictionary empty.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.SearchModels
{
    public class GlobalSearchFormat
    {
        public List<GlobalSearchMapping> Mappings { get; set; }
        public List<AdditionalField> AdditionalFields { get; set; }

        public GlobalSearchFormat()
        {
            Mappings = new List<GlobalSearchMapping>();
            AdditionalFields = new List<AdditionalField>();
        }

    }

    public class SearchFieldMapping
    {
        public string Name { get; set; }
        public Dictionary<string, string[]> MapsTo { get; set; }

        public SearchFieldMapping()
        {
            MapsTo = new Dictionary<string, string[]>();
        }

        /// <summary>
        /// Two mappings with the same Name are equal even when their MapsTo differ, so a HashSet or
        /// Distinct over mappings keeps only the first one with each name.
        /// </summary>
        public override bool Equals(object obj)
        {
            var castObj = obj as SearchFieldMapping;
            if (castObj == null)
                return false;

            return castObj.Name == Name;
        }

        public override int GetHashCode()
        {
            // Hashes on Name to agree with Equals; Name must be non-null before a mapping is
            // hashed, because GetHashCode is called on it directly.
            return Name.GetHashCode();
        }
    }

    public class AdditionalField
    {
        public string EntityName { get; set; }
        public string AttributeName { get; set; }
        public string DisplayName { get; set; }
    }

    public class LookupPlusModel
    {
        public string[] EntityTypes { get; set; }
        public List<GlobalSearchMapping> FieldMappings { get; set; }

        public LookupPlusModel()
        {
            FieldMappings = new List<GlobalSearchMapping>();
        }
    }
}
