/*
 * Plugin that mirrors a created or updated record onto the one linked legacy record whose source
 * location is the Dynamics value. It looks up the legacy mapping for the target's entity and locks
 * that mapping. It then finds the linked legacy record or starts a new one, copies the mapped
 * fields onto it, and creates or updates it. When the mapping names an override field, that field
 * accumulates the names of every field this handler has copied.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
	public class CreateOrUpdateMasterRecordHandler : IPlugin
	{
		public void Execute(IServiceProvider serviceProvider)
		{
			IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
			IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
			// The service runs as the calling user, so the reads and writes below use that user's
			// privileges.
			IOrganizationService org = serviceFactory.CreateOrganizationService(context.UserId);
			ITracingService trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
			MetadataCache metadataCache = new MetadataCache(org);
			
			// Only calls at depth 1 are handled; nested calls are traced and left alone, and
			// messages other than Create and Update do nothing.
			if (context.Depth > 1)
			{
				trace.TraceWithTimestamp($"Depth is {context.Depth}, ignoring");
			}
			else if (context.MessageName == "Create" || context.MessageName == "Update")
			{
				// Wrapping the input parameters in the SDK request class gives typed access to
				// Target.
				Entity target = context.MessageName == "Create" ? new CreateRequest { Parameters = context.InputParameters}.Target : new UpdateRequest { Parameters = context.InputParameters }.Target;

				trace.TraceWithTimestamp($"Handling {context.MessageName} at depth {context.Depth}");

				trace.Trace(target);

				LegacyMapping lm = org.GetLegacyMapping(target.LogicalName);

				trace.TraceWithTimestamp("Waiting for exclusive lock...");

				// Taken before the query so that two runs for the same entity cannot both find no
				// legacy record and both create one.
				lm.Lock(org);

				trace.TraceWithTimestamp("Got exclusive lock");

				QueryExpression query = new QueryExpression(lm.LegacyLogicalName)
				{
					ColumnSet = string.IsNullOrEmpty(lm.DynamicsOverrideField) ? new ColumnSet() : new ColumnSet(lm.DynamicsOverrideField)
				};

				query.Criteria.AddCondition(lm.LegacySourceLocationAttrName, ConditionOperator.Equal, lm.DynamicsSourceAttrValue);
				query.Criteria.AddCondition(lm.LookupAttrName, ConditionOperator.Equal, target.Id);

				trace.TraceWithTimestamp("Retrieving Dynamics source entities...");

				List<Entity> entities = org.RetrieveAll(query).ToList();

				trace.TraceWithTimestamp($"Retrieved {entities.Count} Dynamics source entities");

				if (entities.Count() > 1) throw new InvalidPluginExecutionException($"Duplicate Dynamics legacy record found for {target.LogicalName} record {target.Id}");

				Entity dynamicsSource = entities.FirstOrDefault();

				if (dynamicsSource == null)
				{
					dynamicsSource = new Entity(lm.LegacyLogicalName);
				}
				trace.TraceWithTimestamp("Mapping changes to Dynamics source entity");

				// These fields are never copied from the mapped values; source location and lookup
				// are set only when a new record is created.
				List<string> irrelevantFields = new List<string> { "modifiedon", "modifiedby", lm.LegacySourceLocationAttrName, lm.LookupAttrName };

				Entity mappedFields = org.MapEntity(metadataCache, target, lm.LegacyLogicalName);

				if (!string.IsNullOrEmpty(lm.DynamicsOverrideField))
				{
					string overridden = dynamicsSource.GetAttributeValue<string>(lm.DynamicsOverrideField) ?? "";

					HashSet<string> overrides = new HashSet<string>();

					// Empty entries are dropped and the set keeps each name once. For example,
					// stored text name;;telephone1 plus copied fields name and emailaddress1
					// yields the three names name, telephone1 and emailaddress1.
					foreach (string existingOverride in overridden.Split(';').Where(s => !string.IsNullOrEmpty(s)).ToList())
					{
						overrides.Add(existingOverride);
					}

					foreach (KeyValuePair<string, object> mappedField in mappedFields.Attributes.Where(a => !irrelevantFields.Contains(a.Key)))
					{
						dynamicsSource[mappedField.Key] = mappedField.Value;
						overrides.Add(mappedField.Key);
					}

					dynamicsSource[lm.DynamicsOverrideField] = string.Join(";", overrides.ToArray());
				}
				else
				{
					foreach (KeyValuePair<string, object> mappedField in mappedFields.Attributes.Where(a => !irrelevantFields.Contains(a.Key)))
					{
						dynamicsSource[mappedField.Key] = mappedField.Value;
					}
				}

				// Can be false only when no override field is configured, since otherwise that
				// field is always set above.
				if (dynamicsSource.Attributes.Any())
				{
					// An empty Id means no legacy record was found, so a new one is created.
					if (dynamicsSource.Id == Guid.Empty)
					{
						if (lm.UniqueIdField != null)
							dynamicsSource[lm.UniqueIdField] = Guid.NewGuid().ToString();

						dynamicsSource[lm.LegacySourceLocationAttrName] = new OptionSetValue(lm.DynamicsSourceAttrValue);
						dynamicsSource[lm.LookupAttrName] = target.ToEntityReference();

						trace.TraceWithTimestamp("Creating new Dynamics source entity");

						org.CreateWithStateCode(dynamicsSource);
					}
					else
					{
						trace.TraceWithTimestamp("Updating Dynamics source entity");

						org.Update(dynamicsSource);
					}
				}
			}
		}
	}
}
