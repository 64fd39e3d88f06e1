/*
 * Caches entity metadata by logical name for one organization service. The first GetEntityMetadata
 * call for a name executes a RetrieveEntityRequest with the filters set at construction and stores
 * the response. Later calls with the same exact, case-sensitive name return the stored object
 * without a service call. Entries are never removed.
 */
using System.Collections.Generic;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.Utilities.D365.Metadata {
    public class MetadataCache {
        private readonly IOrganizationService _org;
        private readonly EntityFilters _filters;
        private readonly IDictionary<string, EntityMetadata> _cache;
        
        /// <summary>
        /// By default, attributes, entity properties and relationships are retrieved together.
        /// </summary>
        public MetadataCache(IOrganizationService org) : this(org, EntityFilters.Attributes | EntityFilters.Entity | EntityFilters.Relationships) {}
        public MetadataCache(IOrganizationService org, EntityFilters filters) {
            _org = org;
            _filters = filters;
            _cache = new Dictionary<string, EntityMetadata>();
        }

        public EntityMetadata GetEntityMetadata(string logicalName) {
            if (_cache.TryGetValue(logicalName, out var entityMetadata)) {
                return entityMetadata;
            }

            var req = new RetrieveEntityRequest {
                LogicalName = logicalName,
                EntityFilters = _filters
            };

            entityMetadata = ((RetrieveEntityResponse)_org.Execute(req)).EntityMetadata;
            _cache[logicalName] = entityMetadata;
            return entityMetadata;
        }
    }
}
