/*
 * Holds a lookup as plain string and number properties, built from an SDK EntityReference plus the
 * entity's object type code, and can turn back into an EntityReference.
 */
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;

namespace Vellavia.DuplicateDetectionPlus.Models
{
	internal class ClientEntityReference
	{
		public ClientEntityReference() { }

		public ClientEntityReference(MetadataCache metadataCache, EntityReference lookup)
		{
			var entity = metadataCache.GetEntityMetadata(lookup.LogicalName);
			// The B format wraps the GUID in braces, which the Guid constructor in
			// ToEntityReference parses back.
			id = lookup.Id.ToString("B");
			type = entity.ObjectTypeCode;
			name = lookup.Name;
			entityType = lookup.LogicalName;
			typename = lookup.LogicalName;
		}

		public string id { get; set; }
		public int? type { get; set; }
		public string name { get; set; }
		public string entityType { get; set; }
		public string typename { get; set; }

		public EntityReference ToEntityReference()
		{
			return new EntityReference(this.entityType, new System.Guid(this.id));
		}
	}
}
