/*
 * Two Dataverse plugins share this code: one runs rule upkeep after a configuration change, and
 * the other writes vellavia_duplicatereport rows. The reporting plugin sends top-level Create and
 * Update calls through a duplicate check. It sends merges, and the custom multi-record merge
 * message, straight to report rows marked as merged. The calling user's service runs the duplicate
 * check, while a service created without a user id reads the rules and writes every report row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.Models;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus
{
    public class DuplicateReportingConfigHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            //Set variables for later use
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService org = serviceFactory.CreateOrganizationService(context.UserId);

            // The three calls run in this order, and the publish-all flag is set to false only
            // after publishing and syncing both return without throwing.
            SolutionHelper.PublishDedupeRules(org);
            SolutionHelper.SyncDedupeRulesAndConfigs(org);
            AuthenticationObject.SetPublishAllRequired(org, false);
        }
    }

    public class DuplicateReportingPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            //Set variables for later use
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService org = serviceFactory.CreateOrganizationService(context.UserId);
            // A null user id gives a service that does not act as context.UserId; it is used for
            // the rule query and for every report write.
            IOrganizationService systemOrg = serviceFactory.CreateOrganizationService(null);
            var metadataCache = new MetadataCache(org);

            //update/create
            if (context.MessageName == "Create" && context.Depth == 1)
            {
                // The raw parameter collections are wrapped in typed SDK request and response
                // objects so Target and the new id can be read as properties.
                HandleCreate(org, systemOrg, context.InitiatingUserId, new CreateRequest { Parameters = context.InputParameters }, new CreateResponse { Results = context.OutputParameters });
            }
            else if (context.MessageName == "Update" && context.Depth == 1)
            {
                HandleUpdate(org, systemOrg, metadataCache, context.InitiatingUserId, new UpdateRequest { Parameters = context.InputParameters });
            }
            //merge
            else if (context.MessageName == "Merge" && context.Depth == 1)
            {
                // Merge and Create are only handled at depth 1, so calls started by other plugins
                // or workflows are skipped; the custom message below has no depth check.
                HandleMerge(systemOrg, context.InitiatingUserId, new MergeRequest { Parameters = context.InputParameters });
            }
            else if (context.MessageName == "vellavia_MultiRecordMerge")
            {
                HandleMultiRecordMerge(context, systemOrg, context.InitiatingUserId, context.InputParameters);
            }

        }

        private void HandleMultiRecordMerge(IPluginExecutionContext context, IOrganizationService systemOrg, Guid userId, ParameterCollection inputParameters)
        {
            var paramJson = (string)inputParameters["JsonString"];
            var mergeDetails = JsonConvert.DeserializeObject<MergeRuleMaster>(paramJson);

            // Ids from the JSON win, and the shared variable is read only when they are null, so
            // that variable must then exist; for example "a;b" gives two Guids and two report
            // rows.
            var subordinateIds = mergeDetails.SubordinateIds ?? ((string)context.SharedVariables["QuickMergeSubordinates"]).Split(';').Select(s => new Guid(s)).ToArray();
            foreach (var i in subordinateIds)
            {
                var entity = new Entity("vellavia_duplicatereport")
                {
                    ["vellavia_targettype"] = mergeDetails.LogicalName,
                    ["vellavia_recordid"] = i.ToString(),
                    ["vellavia_merged"] = true,
                    ["vellavia_initiatinguserid"] = new EntityReference("systemuser", userId)
                };

                // Each subordinate gets its own merged report row, and the master record is not
                // recorded.
                systemOrg.Create(entity);
            }
        }

        private void HandleMerge(IOrganizationService systemOrg, Guid userId, MergeRequest mergeRequest)
        {
            // Target is the surviving record and only its type is kept; the row records the
            // subordinate id, which is the record merged away.
            var entity = new Entity("vellavia_duplicatereport")
            {
                ["vellavia_targettype"] = mergeRequest.Target.LogicalName,
                ["vellavia_recordid"] = mergeRequest.SubordinateId.ToString(),
                ["vellavia_merged"] = true, 
                ["vellavia_initiatinguserid"] = new EntityReference("systemuser", userId)
            };

            systemOrg.Create(entity);
        }

        private void HandleUpdate(IOrganizationService org, IOrganizationService systemOrg, MetadataCache metadataCache, Guid userId, UpdateRequest updateRequest)
        {
            // All returns true on an empty set, so an update with no attributes is skipped, and so
            // is one touching only bookkeeping fields such as vellavia_duplicatedetectedid and
            // modifiedon; adding any other field, such as name, runs the check.
            if (updateRequest.Target.Attributes
                .All(attr => IsDedupeUpdate(metadataCache, updateRequest.Target.LogicalName, attr.Key)))
                return;

            CheckDuplicates(org, systemOrg, userId, updateRequest.Target);
        }

        private bool IsDedupeUpdate(MetadataCache metadataCache, string logicalName, string attributeName)
        {
            // The primary id attribute is listed because Target carries the record id alongside
            // the changed fields.
            return attributeName == "vellavia_duplicatedetectedid" ||
                attributeName == "modifiedon" ||
                attributeName == "modifiedby" ||
                attributeName == "modifiedonbehalfby" ||
                attributeName == metadataCache.GetEntityMetadata(logicalName).PrimaryIdAttribute;
        }

        private void HandleCreate(IOrganizationService org, IOrganizationService systemOrg, Guid userId, CreateRequest createRequest, CreateResponse createResponse)
        {
            //Get the newly created record's guid
            createRequest.Target.Id = createResponse.id;

            CheckDuplicates(org, systemOrg, userId, createRequest.Target);
        }

        /// <summary>
        /// Only active rules (statecode 1) for the entity's type are read, with one detection call
        /// per distinct matching entity, and the loop stops at the first hit, so at most one report
        /// row is made per call.
        /// </summary>
        private void CheckDuplicates(IOrganizationService org, IOrganizationService systemOrg, Guid userId, Entity entity)
        {
            var duplicateQuery = new QueryByAttribute("duplicaterule");
            duplicateQuery.AddAttributeValue("baseentityname", entity.LogicalName);
            duplicateQuery.AddAttributeValue("statecode", 1);
            duplicateQuery.ColumnSet = new ColumnSet("matchingentityname");

            var duplicateDefinitions = systemOrg.RetrieveMultiple(duplicateQuery).Entities;

            var checkedDuplicateRules = new HashSet<string>();

            foreach (var dupeRule in duplicateDefinitions)
            {
                var matchingEntityName = dupeRule.GetAttributeValue<string>("matchingentityname");
                // HashSet.Add returns false for a matching entity already checked, which skips
                // rules that share one.
                if (!checkedDuplicateRules.Add(matchingEntityName))
                    continue;

                var duplicateCheck = new RetrieveDuplicatesRequest
                {
                    BusinessEntity = entity,
                    MatchingEntityName = matchingEntityName,
                    PagingInfo = new PagingInfo
                    {
                        Count = 1,
                        PageNumber = 1,
                        ReturnTotalRecordCount = false
                    }
                };
                // The check runs under org, the context.UserId service, not under systemOrg.
                var duplicateResp = (RetrieveDuplicatesResponse)org.Execute(duplicateCheck);

                if (duplicateResp.DuplicateCollection.Entities.Count > 0)
                {
                    var duplicateRecord = new Entity("vellavia_duplicatereport")
                    {
                        ["vellavia_targettype"] = entity.LogicalName,
                        ["vellavia_recordid"] = entity.Id.ToString(),
                        ["vellavia_merged"] = false,
                        ["vellavia_initiatinguserid"] = new EntityReference("systemuser", userId)
                    };

                    systemOrg.Create(duplicateRecord);
                    // Later matching entities are never checked once a duplicate has been
                    // recorded.
                    break;
                }
            }
        }
    }
}
