/*
 * Base for relationship erasure rules: subclasses implement Erase and use GetRelatedEntities to
 * walk the records on the many side of a one-to-many relationship that point at the erased record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager.ErasureConfig.Relationship
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  [DataContract]
  [KnownType(typeof(Unlink))]
  [KnownType(typeof(Delete))]
  public abstract class Operation
  {
	public abstract void Erase(IOrganizationService org, Entity entity, OneToManyRelationshipMetadata relationship);

	/// <summary>
	/// Lazy iterator: each page of 100 is fetched only when the caller has consumed the previous
	/// one, following MoreRecords and the paging cookie until the last page.
	/// </summary>
	protected virtual IEnumerable<Entity> GetRelatedEntities(IOrganizationService org, Entity entity,
	  OneToManyRelationshipMetadata relationship)
	{
	  var paging = new PagingInfo {Count = 100, PageNumber = 1, ReturnTotalRecordCount = false};
	  QueryExpression qry;
	  EntityCollection results;

	  // Party relationships are resolved through the activities themselves, joining
	  // activitypointer to activityparty on activityid where partyid is the erased record.
	  if (relationship.ReferencingEntity == "activityparty")
	  {
		qry = new QueryExpression("activitypointer");
        qry.PageInfo = paging;
        qry.ColumnSet = new ColumnSet("activitytypecode");
		var partyLink = qry.AddLink("activityparty", "activityid", "activityid");
		partyLink.LinkCriteria.AddCondition("partyid", ConditionOperator.Equal, entity.Id);
		// The join yields one row per party entry, so an activity naming the record twice, say as
		// sender and recipient, would otherwise be returned twice.
		var unique = new HashSet<Guid>();
		do
		{
		  results = org.RetrieveMultiple(qry);

		  foreach (var record in results.Entities)
		  {
			if (!unique.Add(record.Id))
			{
			  continue;
			}
			record.LogicalName = record.GetAttributeValue<string>("activitytypecode"); // ActivityPointers are background...
			yield return record;
		  }

		  if (!results.MoreRecords)
		  {
			break;
		  }


		  // The cookie from the previous page must accompany the incremented page number to
		  // continue the same result set.
		  qry.PageInfo.PageNumber++;
		  qry.PageInfo.PagingCookie = results.PagingCookie;
		}
		while (true);
	  }
	  else
	  {
		qry = new QueryExpression(relationship.ReferencingEntity) {PageInfo = paging};
		qry.Criteria.AddCondition(relationship.ReferencingAttribute, ConditionOperator.Equal, entity.Id);
		// Only customer addresses numbered 3 and above are included
		if (relationship.ReferencingEntity == "customeraddress")
		{
		  qry.Criteria.AddCondition("addressnumber", ConditionOperator.GreaterEqual, 3);
		}

		// When deleting an activitypointer you actually delete a background entity like email, appointment etc
		if (relationship.ReferencingEntity == "activitypointer")
		{
		  qry.ColumnSet = new ColumnSet("activitytypecode");
		}
		do
		{
		  results = org.RetrieveMultiple(qry);

		  foreach (var record in results.Entities)
		  {
			yield return record;
		  }

		  if (!results.MoreRecords)
		  {
			break;
		  }

		  qry.PageInfo.PageNumber++;
		  qry.PageInfo.PagingCookie = results.PagingCookie;
		}
		while (true);
	  }
	}
  }
}
