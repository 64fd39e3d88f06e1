/*
 * Relationship operation that detaches related records from the erased record instead of deleting
 * them. Party-list references are removed from each activity's party collections, leaving other
 * parties intact; for any other relationship the referencing lookup is set to null. Attribute
 * metadata for each activity type is fetched once per Erase call and cached.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager.ErasureConfig.Relationship
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  public class Unlink : Operation
  {
	public override void Erase(IOrganizationService org, Entity entity, OneToManyRelationshipMetadata relationship)
	{
	  Dictionary<string, string[]> activityPartyAttributeCache = new Dictionary<string, string[]>(); 

	  foreach (var record in GetRelatedEntities(org, entity, relationship))
	  {
		if (relationship.ReferencingEntity == "activityparty")
		{ // To unlink from an ActivityParty attribute, we update the record in the party collection
		  // record.LogicalName is already the concrete activity type here, and only its party-list
		  // attributes are retrieved.
		  var existing = org.Retrieve(record.LogicalName, record.Id,
			new ColumnSet(GetActivityPartyAttributes(org, record.LogicalName, activityPartyAttributeCache)));
		  var update = new Entity(record.LogicalName, record.Id);

		  foreach (
			var attribute in
			  existing.Attributes.Where(a => a.Value is EntityCollection)
		  )
		  {
			var set = (EntityCollection) attribute.Value;
			var results = new EntityCollection();
			foreach (var party in set.Entities)
			{
			  var role = party.GetAttributeValue<EntityReference>("partyid");
			  // Entries without a party, or pointing at a different record, are kept; for example
			  // an email both from and to the record loses the entry in each collection.
			  if (role == null
				|| role.LogicalName != entity.LogicalName
				|| role.Id != entity.Id)
			  {
				results.Entities.Add(party);
			  }
			}
			if (set.Entities.Count != results.Entities.Count)
			{ // Only write the attribute if we've modified the original entity collection
			  update[attribute.Key] = results;
			}
		  }

		  if (update.Attributes.Count > 0)
		  {
			org.Update(update);
		  }
		} // Other entities have a lookup that we clear, or a special case for an ActivityPointer
		else
		{
		  // Only the lookup is sent, so no other column of the record is touched.
		  var record2 = new Entity(record.LogicalName, record.Id) {[relationship.ReferencingAttribute] = null};
		  if (record.LogicalName == "activitypointer")
		  {
			record2.LogicalName = record.GetAttributeValue<string>("activitytypecode");
		  }
		  org.Update(record2);
		}
	  }
	}

	private string[] GetActivityPartyAttributes(IOrganizationService org, string logicalName, Dictionary<string, string[]> cache)
	{
	  string[] result;
	  if (cache.TryGetValue(logicalName, out result))
	  {
		return result;
	  }

      var request = new RetrieveEntityRequest
      {
        LogicalName = logicalName,
        EntityFilters = EntityFilters.Attributes
      };

      // Only attributes of type PartyList qualify; the result is cached even when empty, so a type
      // without any is not queried again.
      result = ((RetrieveEntityResponse) org.Execute(request)).EntityMetadata.Attributes
        .Where(a => a.AttributeType == AttributeTypeCode.PartyList)
        .Select(a => a.LogicalName)
        .ToArray();
      cache[logicalName] = result;

      return result;
    }
  }
}
