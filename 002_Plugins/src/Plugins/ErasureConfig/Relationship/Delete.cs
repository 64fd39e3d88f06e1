/*
 * Relationship operation that deletes every related record found by GetRelatedEntities.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.ConsentManager.ErasureConfig.Relationship
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  public class Delete : Operation
  {
	public override void Erase(IOrganizationService org, Entity entity, OneToManyRelationshipMetadata relationship)
	{
	  foreach (var record in GetRelatedEntities(org, entity, relationship))
	  {
		// Activity pointer rows are deleted through the concrete activity type held in
		// activitytypecode, which the query requested.
		if (record.LogicalName == "activitypointer")
		{
		  org.Delete(record.GetAttributeValue<string>("activitytypecode"), record.Id);
		}
		else
		{
		  org.Delete(record.LogicalName, record.Id);
		}
	  }
	}
  }
}
