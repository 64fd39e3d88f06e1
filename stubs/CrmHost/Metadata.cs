// Host stand-in (Dynamics 365 can't be had here): entity metadata of a scenario file (README, "Scenario format"),
// given to FakeXrmEasy so that RetrieveEntityRequest and the like answer.
using System;
using System.Linq;
using FakeXrmEasy.Extensions;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public static class Metadata
    {
        public static EntityMetadata Read(JObject o)
        {
            var logicalName = (string)o["logicalName"];
            var entity = new EntityMetadata { LogicalName = logicalName, SchemaName = logicalName };
            entity.SetSealedPropertyValue("PrimaryIdAttribute", (string)o["primaryId"] ?? logicalName + "id");
            entity.SetSealedPropertyValue("PrimaryNameAttribute", (string)o["primaryName"] ?? "name");
            entity.SetSealedPropertyValue("ObjectTypeCode", (int?)o["objectTypeCode"]);
            entity.SetSealedPropertyValue("MetadataId", (Guid?)o["metadataId"] ?? Guid.NewGuid());
            if (o["displayName"] != null)
            {
                entity.DisplayName = new Label(new LocalizedLabel((string)o["displayName"], 1033), new[] { new LocalizedLabel((string)o["displayName"], 1033) });
            }
            if (o["displayCollectionName"] != null)
            {
                entity.DisplayCollectionName = new Label(new LocalizedLabel((string)o["displayCollectionName"], 1033), new[] { new LocalizedLabel((string)o["displayCollectionName"], 1033) });
            }
            // Every attribute comes out readable and valid for create, while in Dynamics 365
            // system columns such as createdon or versionnumber are not valid for create.
            entity.SetAttributeCollection(((JObject)o["attributes"] ?? new JObject()).Properties()
                .Select(p => ReadAttribute(logicalName, p.Name, (string)p.Value, entity.PrimaryIdAttribute)));
            entity.SetSealedPropertyValue("OneToManyRelationships", ReadRelationships(o["oneToMany"]));
            entity.SetSealedPropertyValue("ManyToOneRelationships", ReadRelationships(o["manyToOne"]));
            // No many-to-many relationships are read, unlike Dynamics 365 entities, which can have
            // them.
            entity.SetSealedPropertyValue("ManyToManyRelationships", new ManyToManyRelationshipMetadata[0]);
            return entity;
        }

        static AttributeMetadata ReadAttribute(string entityName, string logicalName, string type, string primaryId)
        {
            var typeCode = Enum.Parse<AttributeTypeCode>(type, true);
            AttributeMetadata attribute = typeCode switch
            {
                AttributeTypeCode.String => new StringAttributeMetadata(),
                AttributeTypeCode.Memo => new MemoAttributeMetadata(),
                AttributeTypeCode.Integer => new IntegerAttributeMetadata(),
                AttributeTypeCode.BigInt => new BigIntAttributeMetadata(),
                AttributeTypeCode.Decimal => new DecimalAttributeMetadata(),
                AttributeTypeCode.Double => new DoubleAttributeMetadata(),
                AttributeTypeCode.Money => new MoneyAttributeMetadata(),
                AttributeTypeCode.Boolean => new BooleanAttributeMetadata(),
                AttributeTypeCode.DateTime => new DateTimeAttributeMetadata(),
                AttributeTypeCode.Picklist => new PicklistAttributeMetadata(),
                AttributeTypeCode.State => new StateAttributeMetadata(),
                AttributeTypeCode.Status => new StatusAttributeMetadata(),
                AttributeTypeCode.Uniqueidentifier => new UniqueIdentifierAttributeMetadata(),
                AttributeTypeCode.Virtual => new MultiSelectPicklistAttributeMetadata(), // a multi-select option set
                _ => new LookupAttributeMetadata()
            };
            attribute.LogicalName = logicalName;
            attribute.SchemaName = logicalName;
            attribute.SetSealedPropertyValue("EntityLogicalName", entityName);
            attribute.SetSealedPropertyValue("AttributeType", typeCode);
            attribute.SetSealedPropertyValue("IsValidForRead", true);
            attribute.SetSealedPropertyValue("IsValidForCreate", true);
            attribute.SetSealedPropertyValue("IsValidForUpdate", logicalName != primaryId);
            attribute.SetSealedPropertyValue("MetadataId", Guid.NewGuid());
            return attribute;
        }

        static OneToManyRelationshipMetadata[] ReadRelationships(JToken token) =>
            ((JArray)token ?? new JArray()).Select(r => new OneToManyRelationshipMetadata
            {
                MetadataId = Guid.NewGuid(),
                SchemaName = (string)r["schemaName"],
                ReferencedEntity = (string)r["referencedEntity"],
                ReferencedAttribute = (string)r["referencedAttribute"],
                ReferencingEntity = (string)r["referencingEntity"],
                ReferencingAttribute = (string)r["referencingAttribute"]
            }).ToArray();
    }
}
