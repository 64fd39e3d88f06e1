/*
 * Builds an expression environment whose fields mirror the readable attributes of one entity.
 * Virtual, party list and image attributes are skipped, and Money and OptionSetValue are mapped to
 * decimal and int so expressions work on plain values.
 */
using Vellavia.Expressions;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk.Metadata;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    class MetadataExpressionEnvironment : ExpressionEnvironment
    {
        public MetadataExpressionEnvironment(EntityMetadata metadata)
        {
            foreach (var attr in metadata.Attributes.Where(a => a.IsValidForRead == true))
            {
                // Create Environment Fields

                if (attr.AttributeTypeName == AttributeTypeDisplayName.VirtualType)
                    continue;

                if (attr.AttributeTypeName == AttributeTypeDisplayName.PartyListType)
                    continue;

                if (attr.AttributeTypeName == AttributeTypeDisplayName.ImageType)
                    continue;

                var type = attr.GetAttributeType();

                if (type == typeof(Microsoft.Xrm.Sdk.Money))
                    type = typeof(decimal);

                if (type == typeof(Microsoft.Xrm.Sdk.OptionSetValue))
                    type = typeof(int);

                Fields.Add(new Field(attr.LogicalName, type, GetDefaultValue(type)));
            }
        }

        /// <summary>
        /// Strings start as empty rather than null, and other types get Activator's default
        /// instance, so an int field starts at 0 and a decimal at 0m.
        /// </summary>
        private object GetDefaultValue(Type type) => type == typeof(string) ? (object)string.Empty : Activator.CreateInstance(type);
    }
}
