/*
 * Rewrites a dictionary of form values in place so that each value matches the SDK type of its
 * attribute, as read from cached entity metadata. Null values and keys with no matching attribute
 * are left untouched, and values of attribute types other than lookup, option set, money and
 * multi-select option set are left unchanged too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    internal static class Serialization
    {
        public static void FormToSdkTypes(IOrganizationService org, MetadataCache metadataCache, string entityName,
            IDictionary<string, object> values)
        {
            // A null or empty dictionary returns before any metadata is requested.
            if (values == null || values.Count == 0)
            {
                return;
            }

            var entityMetadata = metadataCache.GetEntityMetadata(entityName);

            // The entries are copied into an array first because the loop writes back into the
            // same dictionary, which would otherwise break its enumeration.
            foreach (var kvp in values.Where(f=>f.Value!=null).ToArray())
            {
                var attribute = entityMetadata.GetAttribute(kvp.Key);
                if (attribute == null)
                {
                    continue;
                }

                var originalType = attribute.GetAttributeType();

                if (originalType == typeof(EntityReference))
                {
                    // Lookup values come in one of two JSON shapes. An object is rebuilt as an
                    // Entity from its LogicalName and its Key/Value attribute pairs, with every
                    // value read as a string.
                    if (kvp.Value is Newtonsoft.Json.Linq.JObject)
                    {
                        var lookupSource = (Newtonsoft.Json.Linq.JObject) kvp.Value;
                        var lookupEntityName = lookupSource["LogicalName"].Value<string>();
                        var lookupValue = new Entity(lookupEntityName);
                        var attributes = lookupSource["Attributes"].Value<Newtonsoft.Json.Linq.JArray>();
                        foreach (var attributeField in attributes)
                        {
                            lookupValue[attributeField["Key"].Value<string>()] = attributeField["Value"].Value<string>();
                        }

                        values[kvp.Key] = lookupValue;
                    }
                    else
                    {
                        // Any other lookup value is treated as an array, and only its first
                        // element is used, supplying entityType, id and name for the
                        // EntityReference.
                        var array = (Newtonsoft.Json.Linq.JArray) kvp.Value;
                        var value = (Newtonsoft.Json.Linq.JObject) array[0];
                        var entityReference = new EntityReference(value["entityType"].Value<string>(),
                            new Guid(value["id"].Value<string>())) {Name = value["name"].Value<string>()};
                        values[kvp.Key] = entityReference;
                    }
                }
                else if (originalType == typeof(OptionSetValue))
                {
                    // A numeric value such as 3 becomes OptionSetValue(3).
                    values[kvp.Key] = new OptionSetValue(Convert.ToInt32(kvp.Value));
                }
                else if (originalType == typeof(Money))
                {
                    // A value such as 12.5 becomes Money(12.5m).
                    values[kvp.Key] = new Money(Convert.ToDecimal(kvp.Value));
                }
                else if (originalType == typeof(OptionSetValue).Assembly.GetType("Microsoft.Xrm.Sdk.OptionSetValueCollection"))
                {
                    var jarray = (Newtonsoft.Json.Linq.JArray)kvp.Value;
                    var optionsetArray = jarray.ToObject<int[]>().Select(i => new OptionSetValue(i)).ToList();
                    // A JSON array such as [1, 2] becomes a collection holding OptionSetValue(1)
                    // and OptionSetValue(2), built through its constructor that takes the list.
                    values[kvp.Key] = Activator.CreateInstance(originalType, optionsetArray);
                }
            }
        }
    }
}
