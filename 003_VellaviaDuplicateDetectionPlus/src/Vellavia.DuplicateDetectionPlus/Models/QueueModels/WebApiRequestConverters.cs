/*
 * Converts SDK organization requests into WebApiRequest objects, each holding a relative URL, an
 * HTTP method and a parameter dictionary for the Dataverse Web API. There is one public extension
 * method per request type, and each returns one or more requests in the order they should be sent.
 * Private helpers use MetadataCache to look up entity set names, primary id attributes and
 * navigation properties, and they turn Entity attribute values into OData-shaped values. Update
 * and merge also add DELETE $ref requests for lookups set to null, because the attribute formatter
 * leaves null lookups out of the body.
 */
using Vellavia.Utilities.D365.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
	internal static class WebApiRequestConverters
	{
		#region Default
		/// <summary>
		/// Wraps the request with OrganizationRequestSerializer.WrapInAction, passing the system
		/// flag and the user. It then posts only the wrapped request's Request and User parameters
		/// to the vellavia_ExecuteMissingWebAPIAction action, so the wrapped request must carry
		/// both keys.
		/// </summary>
		public static WebApiRequest ToDefaultWebApiRequest(this OrganizationRequest request, bool system, Guid user)
		{
			request = OrganizationRequestSerializer.WrapInAction(request, system, user);

			return new WebApiRequest()
			{
				Url = "vellavia_ExecuteMissingWebAPIAction",
				Method = "POST",
				Parameters = new Dictionary<string, object>()
				{
					["Request"] = request.Parameters["Request"],
					["User"] = request.Parameters["User"]
				}
			};
		}
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this MergeRequest request, MetadataCache metadataCache)
		{
			List<WebApiRequest> requests = new List<WebApiRequest>();

			WebApiRequest mergeRequest = new WebApiRequest()
			{
				Url = "Merge",
				Method = "POST",
				Parameters = new Dictionary<string, object>()
				{
					["PerformParentingChecks"] = request.PerformParentingChecks,
					["Target"] = ToWebApiFormat(request.Target, metadataCache),
					["Subordinate"] = ToWebApiFormat(new EntityReference(request.Target.LogicalName, request.SubordinateId), metadataCache),
					["UpdateContent"] = ToWebApiFormat(request.UpdateContent, metadataCache, true),
				}
			};
			requests.Add(mergeRequest);

			requests.AddRange(GetNullLookupDeleteRequests(request.UpdateContent, metadataCache));

			return requests;
		}
		/// <summary>
		/// Returns an empty array when no attribute is null, so entity metadata is fetched only
		/// when it is needed. Otherwise each null attribute whose metadata is a lookup yields
		/// DELETE requests. Null attributes of other kinds are dropped by OfType and stay in the
		/// main body as nulls.
		/// </summary>
		private static IEnumerable<WebApiRequest> GetNullLookupDeleteRequests(Entity target, MetadataCache metadataCache)
		{
			if (target.Attributes.Any(attr => attr.Value == null))
			{
				EntityMetadata metadata = metadataCache.GetEntityMetadata(target.LogicalName);
				IEnumerable<LookupAttributeMetadata> nullLookups = target.Attributes
					.Where(attr => attr.Value == null)
					.Select(attr => metadata.GetAttribute(attr.Key))
					.OfType<LookupAttributeMetadata>();
				return nullLookups.SelectMany(attr => GetNullLookupDeleteRequests(target.ToEntityReference(), metadataCache, metadata, attr));
			}
			else
			{
				return new WebApiRequest[] { };
			}
		}
		/// <summary>
		/// Builds a DELETE on entityset(id)/navigationproperty/$ref for every many-to-one
		/// relationship that uses this lookup as its referencing attribute. A lookup that has
		/// several relationships, one per target table, therefore yields several deletes.
		/// </summary>
		private static IEnumerable<WebApiRequest> GetNullLookupDeleteRequests(EntityReference target, MetadataCache metadataCache, EntityMetadata metadata, LookupAttributeMetadata attr)
		{
			IEnumerable<OneToManyRelationshipMetadata> relationships = metadata.ManyToOneRelationships.Where(relationship => relationship.ReferencingAttribute == attr.LogicalName);
			return relationships.Select(relationship => new WebApiRequest()
			{
				Url = target.ToODataUrl(metadataCache) + "/" + relationship.ReferencingEntityNavigationPropertyName + "/$ref",
				Method = "DELETE"
			});
		}
		/// <summary>
		/// Sends the attributes as a PATCH to the record's entityset(id) URL. It then appends the
		/// DELETE requests for any lookups that the update sets to null.
		/// </summary>
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this UpdateRequest request, MetadataCache metadataCache)
		{
			List<WebApiRequest> requests = new List<WebApiRequest>();

			WebApiRequest updateRequest = new WebApiRequest()
			{
				Url = request.Target.ToEntityReference().ToODataUrl(metadataCache),
				Method = "PATCH",
				Parameters = request.Target.ToWebApiFormat(metadataCache)
			};
			requests.Add(updateRequest);

			requests.AddRange(GetNullLookupDeleteRequests(request.Target, metadataCache));

			return requests;
		}
		/// <summary>
		/// Posts the attributes to /entityset. Unlike update and merge, it adds no DELETE requests,
		/// so a null lookup on a new record is simply left out of the body.
		/// </summary>
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this CreateRequest request, MetadataCache metadataCache)
		{
			List<WebApiRequest> requests = new List<WebApiRequest>();

			var metadata = metadataCache.GetEntityMetadata(request.Target.LogicalName);
			WebApiRequest createRequest = new WebApiRequest()
			{
				Url = "/" + metadata.EntitySetName,
				Method = "POST",
				Parameters = request.Target.ToWebApiFormat(metadataCache)
			};
			requests.Add(createRequest);

			return requests;
		}
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this LoseOpportunityRequest request, MetadataCache metadataCache)
		{
			/* Based on https://docs.microsoft.com/en-us/dynamics365/customer-engagement/web-api/loseopportunity_4_1
			 * We don't want OpportunityRef but the rest is the same.
			 */
			return new[]
			{
				new WebApiRequest()
				{
					Url = "LoseOpportunity",
					Method = "POST",
					Parameters = new Dictionary<string, object>()
					{
						["OpportunityClose"] = request.OpportunityClose.ToWebApiFormat(metadataCache),
						["Status"] = request.Status.Value
					}
				}
			};
		}
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this AssociateRequest request, MetadataCache metadataCache)
		{
			/* Based on https://docs.microsoft.com/en-us/dynamics365/customer-engagement/web-api/campaign_AddMembersList */
			return request.RelatedEntities.Select(related => new WebApiRequest()
			{
				Url = string.Format("{0}/{1}/$ref", related.ToODataUrl(metadataCache), request.Relationship.SchemaName),
				Method = "POST",
				Parameters = new Dictionary<string, object>()
				{
					["@odata.id"] = request.Target.ToODataUrl(metadataCache),
				}
			});
		}
		/// <summary>
		/// Emits one DELETE per related record, naming the target by its raw id inside the
		/// navigation segment, as in relatedset(id)/SchemaName(targetId)/$ref. Like the associate
		/// conversion, it is evaluated lazily.
		/// </summary>
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this DisassociateRequest request, MetadataCache metadataCache)
		{
			return request.RelatedEntities.Select(related => new WebApiRequest()
			{
				Url = $"{related.ToODataUrl(metadataCache)}/{request.Relationship.SchemaName}({request.Target.Id})/$ref",
				Method = "DELETE"
			});
		}
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this AddItemCampaignRequest request, MetadataCache metadataCache)
		{
			/* Based on https://docs.microsoft.com/en-us/dynamics365/customer-engagement/web-api/search_campaign_list */
			return new[]
			{
				new WebApiRequest()
				{
					Url = new EntityReference(request.EntityName, request.EntityId).ToODataUrl(metadataCache) + "/Microsoft.Dynamics.CRM.AddItemCampaign",
					Method = "POST",
					Parameters = new Dictionary<string, object>()
					{
						["Campaign"] = new EntityReference("campaign", request.CampaignId).ToWebApiFormat(metadataCache),
					}
				}
			};
		}
		/// <summary>
		/// C# overload resolution picks this overload only when the compile-time type is
		/// OrganizationRequest; the more specific types above get their own overloads. It posts to
		/// /RequestName with exactly five parameters. Entities keep their id and type, references
		/// become id payloads, and a value of any other type becomes null through as and ?.
		/// </summary>
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this OrganizationRequest request, MetadataCache metadataCache)
		{
			/* Based on https://docs.microsoft.com/en-gb/dynamics365/customer-engagement/web-api/search_organizationrequest_execute */
			return new[]
			{
				new WebApiRequest()
				{
					Url = "/" + request.RequestName,
					Method = "POST",
					Parameters = new Dictionary<string, object>()
					{
						["Account"] = (request.Parameters["Account"] as Entity)?.ToWebApiFormat(metadataCache, true),
						["AccountId"] = (request.Parameters["AccountId"] as EntityReference)?.ToWebApiFormat(metadataCache),
						["Contact"] = (request.Parameters["Contact"] as Entity)?.ToWebApiFormat(metadataCache, true),
						["ContactId"] = (request.Parameters["ContactId"] as EntityReference)?.ToWebApiFormat(metadataCache),
						["LeadIds"] = request.Parameters["LeadIds"] as string
					}
				}
			};
		}
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this AddItemCampaignActivityRequest request, MetadataCache metadataCache)
		{
			/* Based on https://docs.microsoft.com/en-us/dynamics365/customer-engagement/web-api/search_campaign_email */
			return new[]
			{
				new WebApiRequest()
				{
					Url = "AddItemCampaignActivity",
					Method = "POST",
					Parameters = new Dictionary<string, object>()
					{
						["CampaignActivity"] = new EntityReference("campaignactivity", request.CampaignActivityId).ToWebApiFormat(metadataCache),
						["Item"] = new EntityReference(request.EntityName, request.ItemId).ToWebApiFormat(metadataCache),
					}
				}
			};
		}
		/// <summary>
		/// Calls the bound QualifyLead action on the URL built from the LeadId reference. The three
		/// create flags and the status integer are passed through unchanged.
		/// </summary>
		public static IEnumerable<WebApiRequest> ToWebApiRequests(this QualifyLeadRequest request, MetadataCache metadataCache)
		{
			return new[]
			{
				new WebApiRequest()
				{
					Url = request.LeadId.ToODataUrl(metadataCache) + "/Microsoft.Dynamics.CRM.QualifyLead",
					Method = "POST",
					Parameters = new Dictionary<string, object>()
					{
						["CreateAccount"] = request.CreateAccount,
						["CreateContact"] = request.CreateContact,
						["CreateOpportunity"] = request.CreateOpportunity,
						["Status"] = request.Status.Value,
						["SuppressDuplicateDetection"] = true, // This is the whole point of this plugin, don't run duplicate detection while we are qualifying the lead!
					}
				}
			};
		}
		#endregion

		private static IDictionary<string, object> ToWebApiFormat(this EntityReference entityRef, MetadataCache metadataCache)
		{
			var metadata = metadataCache.GetEntityMetadata(entityRef.LogicalName);
			return new Dictionary<string, object>()
			{
				[metadata.PrimaryIdAttribute] = entityRef.Id,
				["@odata.type"] = "Microsoft.Dynamics.CRM." + entityRef.LogicalName,
			};
		}

		private static string ToODataNavigationProperty(this LookupAttributeMetadata attr, EntityMetadata metadata, string referencedType)
		{
			if (attr.AttributeType == AttributeTypeCode.Owner)
			{
				referencedType = "owner";
			}
			OneToManyRelationshipMetadata relationship = metadata.ManyToOneRelationships.Single(rel => rel.ReferencingAttribute == attr.LogicalName && rel.ReferencedEntity == referencedType);
			return relationship.ReferencingEntityNavigationPropertyName + "@odata.bind";
		}

		/// <summary>
		/// Builds the relative address entityset(id) from the table's EntitySetName. The Guid is
		/// printed in its default hyphenated form.
		/// </summary>
		private static string ToODataUrl(this EntityReference entityRef, MetadataCache metadataCache)
		{
			var metadata = metadataCache.GetEntityMetadata(entityRef.LogicalName);
			return $"{metadata.EntitySetName}({entityRef.Id})";
		}

		private static IDictionary<string, object> ToWebApiFormat(this Entity entity, MetadataCache metadataCache, bool includeId = false)
		{
			var metadata = metadataCache.GetEntityMetadata(entity.LogicalName);
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			if (includeId == true)
			{
				parameters["@odata.type"] = "Microsoft.Dynamics.CRM." + entity.LogicalName;
				if (entity.Id != Guid.Empty)
				{
					parameters[metadata.PrimaryIdAttribute] = entity.Id;
				}
			}
			foreach (var attr in entity.Attributes)
			{
				// Null lookups are skipped here; update and merge clear them through separate
				// DELETE requests instead.
				if (metadata.GetAttribute(attr.Key) is LookupAttributeMetadata && attr.Value == null)
				{
					continue;
				}
				switch (attr.Value)
				{
					case EntityReference val:
						// A reference does not keep its attribute name. It becomes the lookup's
						// navigation property plus @odata.bind, valued with the referenced
						// record's entityset(id) URL.
						parameters[((LookupAttributeMetadata)metadata.GetAttribute(attr.Key)).ToODataNavigationProperty(metadata, val.LogicalName)] = val.ToODataUrl(metadataCache);
						break;
					// Money and single option values are unwrapped to their decimal and integer
					// values.
					case Money val:
						parameters[attr.Key] = val.Value;
						break;
					case OptionSetValue val:
						parameters[attr.Key] = val.Value;
						break;
					case EntityCollection val:
						parameters[attr.Key] = val.Entities.Select(e => e.ToWebApiFormat(metadataCache)).ToArray();
						break;
					case DateTime val:
						parameters[attr.Key] = val.ToODataFormat((DateTimeAttributeMetadata)metadata.GetAttribute(attr.Key));
						break;
					// Multi-select values are joined into one string, so options 1 and 3 become
					// "1,3".
					case DataCollection<OptionSetValue> val:
						parameters[attr.Key] = string.Join(",", val.Select(v => v.Value.ToString()));
						break;
					// Any other value, including a null in a non-lookup attribute, is passed
					// through unchanged.
					default:
						parameters[attr.Key] = attr.Value;
						break;
				}
			}
			return parameters;
		}

		/// <summary>
		/// DateOnly attributes get only the date part. Every other behaviour gets date and time to
		/// the second with a literal Z appended. No conversion to UTC happens here, so the value's
		/// own clock time is written.
		/// </summary>
		private static string ToODataFormat(this DateTime value, DateTimeAttributeMetadata metadata)
		{
			return metadata.DateTimeBehavior == DateTimeBehavior.DateOnly ? value.ToString("yyyy-MM-dd") : value.ToString("yyyy-MM-ddTHH:mm:ssZ");
		}
	}
}
