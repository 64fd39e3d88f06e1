/*
 * Erases personal data from a contact or lead when the record is moved into its erasure state,
 * driven by a per-entity erasure configuration. After the state checks and config lookup, it reads
 * only the configured columns, plus any hash target columns, that exist in the entity's metadata.
 * It keeps a copy of their values and lets each attribute config rewrite the in-memory record.
 * Each relationship config then acts on related records. For voice configs it also deletes posts
 * regarding the record. Last, it sends a single update holding only the columns whose values
 * changed.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
  public class PerformGDPRErasurePlugin : IPlugin
  {
    public void Execute(IServiceProvider serviceProvider)
    {
      var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

      var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
      // A null user id gives a service that runs as the system user rather than as the caller.
      var systemOrg = factory.CreateOrganizationService(null);

      // Wrapping the input parameters in a typed request lets EntityMoniker, State and Status be
      // read by name.
      var setStateRequest = new SetStateRequest() { Parameters = context.InputParameters };

      var erasedRecord = setStateRequest.EntityMoniker;

      // Only contact and lead are state-checked; a contact continues only for State 1, a lead only
      // for State 2 with Status 888880000. Any other entity name skips this guard and goes on to
      // the config lookup.
      if ((erasedRecord.LogicalName == "contact" && setStateRequest.State.Value != 1)
        || (erasedRecord.LogicalName == "lead" && (setStateRequest.State.Value != 2 || setStateRequest.Status.Value != 888880000))) { // Status = Disqualified

        return;
      }

      // Get Config
      ErasureConfig.Entity entityConfig = ErasureConfig.Entity.LoadConfig(systemOrg, erasedRecord.LogicalName, out bool isForVoice);

      // A null config means no erasure is set up for this entity, so the record is left untouched.
      if (entityConfig is null) {
        return;
      }

      LicenseVerifier.VerifyLicense(systemOrg);

      // Add to context that this is an erasure so that IsConsentUpdatePermitted always returns true
      context.SharedVariables.Add("PerformingGDPRErasure", true);

      // Set Config Specified Fields
      var entityMetadata = ((RetrieveEntityResponse)systemOrg.Execute(new RetrieveEntityRequest() { LogicalName = erasedRecord.LogicalName, EntityFilters = EntityFilters.Attributes | EntityFilters.Relationships })).EntityMetadata;
      // Config keys with no matching column in the metadata are dropped so that Retrieve is not
      // asked for unknown attributes.
      var selectAttrs =
        from a in entityConfig.Attributes
        where entityMetadata.Attributes.Any(attr => attr.LogicalName == a.Key)
        select a.Key;

      // Get Attributes for Hashed Fields
      var getHashAttrs =
        from a in entityConfig.Attributes.Where(kv => entityMetadata.Attributes.Any(attr => attr.LogicalName == kv.Key)).Select(kv => kv.Value)
        where a is ErasureConfig.Attribute.Hash
        select a as ErasureConfig.Attribute.Hash into h
        where !string.IsNullOrEmpty(h.HashField)
        where entityMetadata.Attributes.Any(attr => attr.LogicalName == h.HashField)
        select h.HashField;

      // Distinct removes a column named both as a configured attribute and as a hash target.
      Entity entity = systemOrg.Retrieve(erasedRecord.LogicalName, erasedRecord.Id, new ColumnSet(selectAttrs.Concat(getHashAttrs).Distinct().ToArray()));

      // Clone the Original Entity for Comparison
      Entity originalEntity = new Entity(entity.LogicalName, entity.Id);
      // The copy holds the pre-erasure values that the change comparison below checks against.
      foreach (var attr in entity.Attributes) {
        originalEntity[attr.Key] = attr.Value;
      }

      // Overwrite Attributes
      foreach (var attribute in entityConfig.Attributes) {
        // Config entries for statecode and statuscode never reach Erase, so this request's own
        // state change is not overwritten.
        if (attribute.Key == "statecode" || attribute.Key == "statuscode") {
          continue;
        }

        attribute.Value.Erase(entity, attribute.Key);
      }

      // Handle Relationships
      if (entityConfig.Relationships.Count > 0) {
        foreach (var rel in entityConfig.Relationships) {
          // Relationship keys that don't match a one-to-many schema name on this entity are
          // skipped.
          var relMeta = entityMetadata.OneToManyRelationships.SingleOrDefault(r => r.SchemaName == rel.Key);

          if (relMeta is null) {
            continue;
          }

          rel.Value.Erase(systemOrg, entity, relMeta);
        }
      }

      if (isForVoice) {
        // Voice specific parts
        // Delete all related posts
        var pageInfo = new PagingInfo {
          Count = 100,
          PageNumber = 1,
          ReturnTotalRecordCount = false
        };

        // Query post entity
        var postQry = new QueryExpression("post") {
          PageInfo = pageInfo
        };

        // Matches every post whose regardingobjectid is the erased record, fetched 100 per page.
        postQry.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, erasedRecord.Id);

        foreach (var post in GetRelatedPosts(systemOrg, postQry)) {
          systemOrg.Delete("post", post.Id);
        }
      }

      var entityToUpdate = new Entity(originalEntity.LogicalName, originalEntity.Id);

      foreach (var attr in entity.Attributes) {
        originalEntity.Attributes.TryGetValue(attr.Key, out object originalValue);
        object newValue = attr.Value;

        // Object != compares references, so Equals decides for distinct instances: two separate
        // "abc" strings are equal and left out, null to "x" is included, and null to null is
        // skipped.
        if (originalValue != newValue && (originalValue is null || !originalValue.Equals(newValue))) {
          entityToUpdate[attr.Key] = newValue;
        }
      }

      // No request is sent when erasure changed nothing.
      if (entityToUpdate.Attributes.Any()) {
        systemOrg.Update(entityToUpdate);
      }
    }

    /// <summary>
    /// Lazily pages through the query, setting the next page number and the paging cookie on the
    /// caller's query object until MoreRecords is false.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Entity> GetRelatedPosts(IOrganizationService systemOrg, QueryExpression postQry)
    {
      while (true) {
        // Retrieve the posts in each page.
        EntityCollection results = systemOrg.RetrieveMultiple(postQry);

        foreach (Entity c in results.Entities) {
          yield return c;
        }

        if (results.MoreRecords) {
          postQry.PageInfo.PageNumber++;
          postQry.PageInfo.PagingCookie = results.PagingCookie;
        } else {
          yield break;
        }
      }
    }
  }
}
