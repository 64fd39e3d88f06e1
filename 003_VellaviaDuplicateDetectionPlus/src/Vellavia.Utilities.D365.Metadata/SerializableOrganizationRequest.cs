    /*
     * Mirrors an OrganizationRequest as plain classes with parameterless constructors and settable
     * properties, so XmlSerializer can write and read it; XmlType sets each element's type name.
     * The constructors walk request, parameters and entity attributes into wrappers, and
     * ToOrganizationRequest walks them back. Only parameter values that are Entity instances are
     * wrapped; every other value, including entity attribute values, is stored as the original
     * object.
     */
    using Microsoft.Xrm.Sdk;
    using System;
    using System.Collections.Generic;
    using System.Linq;

using System.Xml.Serialization;

namespace Vellavia.Utilities.D365.Metadata
{
    [XmlType("OrganizationRequest")]
    public class SerializableOrganizationRequest
    {
        public SerializableOrganizationRequest() { }

        public SerializableOrganizationRequest(OrganizationRequest request)
        {
            Name = request.RequestName;
            // Each parameter passes through SerializableParameter, which wraps Entity values.
            Parameters = request.Parameters.Select(p => new SerializableParameter(p)).ToList();
        }

        public string Name { get; set; }

        public List<SerializableParameter> Parameters { get; set; }

        /// <summary>
        /// Parameters must not be null, as it is when only the parameterless constructor has run.
        /// </summary>
        public OrganizationRequest ToOrganizationRequest()
        {
            var req = new OrganizationRequest(Name);
            foreach (var param in Parameters)
            {
                req.Parameters.Add(param.Key, param.DeserializedValue());
            }
            return req;
        }
    }

    [XmlType("Parameter")]
    public class SerializableParameter
    {
        public SerializableParameter() { }
        public SerializableParameter(KeyValuePair<string, object> param)
        {
            Key = param.Key;
            Value = GetSerializableValue(param.Value);
        }

        public string Key { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Only a direct Entity is wrapped; an EntityCollection or any other value is returned as
        /// is.
        /// </summary>
        private object GetSerializableValue(object value)
        {
            var entity = value as Entity;
            if (entity != null)
                return new SerializableEntity(entity);
            else
                return value;
        }

        /// <summary>
        /// Reverses the wrapping, so a stored SerializableEntity comes back as an Entity and
        /// anything else is returned unchanged.
        /// </summary>
        public object DeserializedValue()
        {
            var entity = this.Value as SerializableEntity;
            if (entity != null)
                return entity.GetEntity();
            else
                return Value;
        }
    }

    [XmlType("Entity")]
    public class SerializableEntity
    {
        public SerializableEntity() { }
        public SerializableEntity(Entity entity)
        {
            LogicalName = entity.LogicalName;
            Id = entity.Id;
            Attributes = entity.Attributes.Select(attr => new SerializableAttribute(attr)).ToList();
        }

        public string LogicalName { get; set; }

        public Guid Id { get; set; }

        public List<SerializableAttribute> Attributes { get; set; }

        /// <summary>
        /// Sets each attribute through the indexer, so a repeated key keeps the later value;
        /// Attributes must not be null.
        /// </summary>
        public Entity GetEntity()
        {
            var entity = new Entity(LogicalName, Id);
            foreach (var attribute in Attributes)
            {
                entity[attribute.Key] = attribute.Value;
            }
            return entity;
        }
    }

    [XmlType("Attribute")]
    public class SerializableAttribute
    {
        public SerializableAttribute() { }
        public SerializableAttribute(KeyValuePair<string, object> attribute)
        {
            Key = attribute.Key;
            Value = attribute.Value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }
}
