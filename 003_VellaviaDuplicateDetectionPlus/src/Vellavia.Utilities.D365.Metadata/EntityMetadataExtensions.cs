/*
 * Finds an entity's attribute by logical name, ignoring case. Returns null when none matches and
 * throws if more than one does.
 */
using System;
using System.Linq;

using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.Utilities.D365.Metadata {
    public static class EntityMetadataExtensions {
        public static AttributeMetadata GetAttribute(this EntityMetadata metaData, string attributeName) {
            return metaData.Attributes.SingleOrDefault(a => a.LogicalName.Equals(attributeName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
