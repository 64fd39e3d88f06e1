/*
 * Erasure configuration for one entity type, mapping relationship names and attribute names to the
 * operation applied to each, deserialized from JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager.ErasureConfig
{
  [DataContract]
  public class Entity
  {
	const string ConfigEntityName = "vellavia_gdprerasureconfiguration";
	const string ConfigAttributeName = "vellavia_configuration";
	const string ConfigPostAttributeName = "vellavia_deleteposts";
	const string ConfigFilterAttribute = "vellavia_name";

	[DataMember]
	public Dictionary<string, Relationship.Operation> Relationships { get; set; }

	[DataMember]
	public Dictionary<string, Attribute.Operation> Attributes { get; set; }

	/// <summary>
	/// Reads the configuration record whose name equals the entity's logical name; returns null
	/// with deletePosts false when no record exists, and SingleOrDefault throws if more than one
	/// matches.
	/// </summary>
	public static Entity LoadConfig(IOrganizationService org, string logicalName, out bool deletePosts)
	{
	  deletePosts = false;

	  var query = new QueryByAttribute(ConfigEntityName);
	  query.ColumnSet = new ColumnSet(ConfigAttributeName, ConfigPostAttributeName);
	  query.AddAttributeValue(ConfigFilterAttribute, logicalName);

	  var result = org.RetrieveMultiple(query).Entities.SingleOrDefault();
	  if (result == null)
	  {
		return null;
	  }

	  // A missing or null flag reads as false.
	  deletePosts = result.GetAttributeValue<bool>(ConfigPostAttributeName);

	  return LoadConfig(result.GetAttributeValue<string>(ConfigAttributeName));
	}

	public static Entity LoadConfig(string json)
	{
	  if (string.IsNullOrEmpty(json))
	  {
		return null;
	  }

	  using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
	  {
		// Simple dictionary format lets Relationships and Attributes appear as plain JSON objects
		// keyed by name instead of key/value pair arrays.
		var settings = new DataContractJsonSerializerSettings {UseSimpleDictionaryFormat = true};
		var serializer = new DataContractJsonSerializer(typeof (Entity), settings);
		return (Entity) serializer.ReadObject(stream);
	  }
	}
  }
}
