// Host stand-in (Dynamics 365 can't be had here): the typed values of a scenario file, read from JSON
// and written back to JSON in the same spelling (README, "Scenario format").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrmHost
{
    public static class Values
    {
        /// <summary>Converts FetchXML to a QueryExpression; set by the host to the fake organisation's converter.</summary>
        public static Func<string, QueryExpression> FetchToQuery { get; set; }

        public static object Read(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                    return null;
                case JTokenType.String:
                    return (string)token;
                case JTokenType.Integer:
                    return (int)token;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Array:
                    return token.Select(Read).ToArray();
            }

            var o = (JObject)token;
            if (o["attributes"] != null) return ReadEntity(o);
            if (o["logicalName"] != null) return new EntityReference((string)o["logicalName"], ReadGuid(o["id"])) { Name = (string)o["name"] };
            if (o["option"] != null) return new OptionSetValue((int)o["option"]);
            if (o["options"] != null) return new OptionSetValueCollection(o["options"].Select(v => new OptionSetValue((int)v)).ToList());
            if (o["money"] != null) return new Money((decimal)o["money"]);
            if (o["decimal"] != null) return (decimal)o["decimal"];
            if (o["double"] != null) return (double)o["double"];
            if (o["dateTime"] != null) return o["dateTime"].ToObject<DateTime>();
            if (o["guid"] != null) return ReadGuid(o["guid"]);
            if (o["entities"] != null) return new EntityCollection(o["entities"].Select(e => ReadEntity((JObject)e)).ToList()) { EntityName = (string)o["entityName"] };
            if (o["references"] != null) return new EntityReferenceCollection(o["references"].Select(r => (EntityReference)Read(r)).ToList());
            if (o["fetchXml"] != null) return new FetchExpression((string)o["fetchXml"]);
            if (o["queryExpression"] != null) return FetchToQuery((string)o["queryExpression"]);
            throw new FormatException("Unknown typed value: " + o.ToString(Formatting.None));
        }

        public static Entity ReadEntity(JObject o)
        {
            var entity = new Entity((string)o["logicalName"], ReadGuid(o["id"]));
            foreach (var attribute in (JObject)o["attributes"] ?? new JObject())
            {
                entity[attribute.Key] = Read(attribute.Value);
            }
            return entity;
        }

        public static ParameterCollection ReadParameters(JToken token)
        {
            var parameters = new ParameterCollection();
            foreach (var p in (JObject)token ?? new JObject())
            {
                parameters[p.Key] = Read(p.Value);
            }
            return parameters;
        }

        static Guid ReadGuid(JToken token) => token == null ? Guid.Empty : Guid.Parse((string)token);

        public static JToken Write(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case string or int or bool or long: return new JValue(value);
                case Guid g: return new JObject { ["guid"] = g.ToString() };
                case decimal d: return new JObject { ["decimal"] = d };
                case double d: return new JObject { ["double"] = d };
                case DateTime dt: return new JObject { ["dateTime"] = dt };
                case Money m: return new JObject { ["money"] = m.Value };
                case OptionSetValue os: return new JObject { ["option"] = os.Value };
                case OptionSetValueCollection osc: return new JObject { ["options"] = new JArray(osc.Select(v => v.Value)) };
                case EntityReference r: return new JObject { ["logicalName"] = r.LogicalName, ["id"] = r.Id.ToString(), ["name"] = r.Name };
                case AliasedValue a: return Write(a.Value);
                case Entity e: return WriteEntity(e);
                case EntityCollection c: return new JObject { ["entityName"] = c.EntityName, ["entities"] = new JArray(c.Entities.Select(WriteEntity)) };
                case EntityReferenceCollection rc: return new JObject { ["references"] = new JArray(rc.Select(Write)) };
                case FetchExpression f: return new JObject { ["fetchXml"] = f.Query };
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case IEnumerable<KeyValuePair<string, object>> pairs: return new JObject(pairs.Select(kv => new JProperty(kv.Key, Write(kv.Value))));
                case IEnumerable items: return new JArray(items.Cast<object>().Select(Write));
            }
            return JToken.FromObject(value, JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        public static JObject WriteEntity(Entity entity) => new JObject
        {
            ["logicalName"] = entity.LogicalName,
            ["id"] = entity.Id.ToString(),
            ["attributes"] = new JObject(entity.Attributes.OrderBy(a => a.Key).Select(a => new JProperty(a.Key, Write(a.Value))))
        };
    }
}
