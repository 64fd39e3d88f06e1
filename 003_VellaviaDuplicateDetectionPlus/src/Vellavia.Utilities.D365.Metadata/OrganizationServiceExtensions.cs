/*
 * Gives each organization service instance one shared MetadataCache, kept in a static dictionary
 * for the life of the process. The lock covers only finding or creating that cache; the metadata
 * lookup itself runs after the lock is released.
 */
using System.Collections.Generic;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.Utilities.D365.Metadata {
    public static class OrganizationServiceExtensions {
        private static readonly IDictionary<IOrganizationService, MetadataCache> MetaDataCache = new Dictionary<IOrganizationService, MetadataCache>();

        public static EntityMetadata GetEntityMetaData(this IOrganizationService org, string logicalName) {
            MetadataCache cache;
            lock (MetaDataCache) {
                if (!MetaDataCache.TryGetValue(org, out cache)) {
                    cache = new MetadataCache(org);
                    MetaDataCache.Add(org, cache);
                }
            }

            return cache.GetEntityMetadata(logicalName);
        }
    }
}
