/*
 * Collects SDK requests, each marked as system or not, along with warning texts, and turns the
 * requests into one serialised batch. Reformat keeps the queued order. It produces either XML of
 * organisation requests, with system requests wrapped in the custom action, or indented JSON of
 * Web API request descriptions built by per-type converters. Warnings are not included in either
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
    internal class QueueMultiRecordMergeDetails
    {
        public QueueMultiRecordMergeDetails()
        {
            QueuedRequests = new List<OrganizationRequestWithUser>();
            Warnings = new List<string>();
        }

        public List<OrganizationRequestWithUser> QueuedRequests { get; set; }

        public List<string> Warnings { get; set; }

        /// <summary>
        /// Requests are kept in the order they are added, which is the order Reformat writes them.
        /// </summary>
        public void AddRequest(OrganizationRequest request, bool system)
        {
            QueuedRequests.Add(new OrganizationRequestWithUser { Request = request, System = system });
        }

        public string Reformat(OutputFormat format, MetadataCache metadataCache, Guid userId)
        {
            if (format == OutputFormat.OrganizationSvc)
            {
                // Evaluated lazily, so the wrapping happens while the collection is serialised;
                // non-system requests are written as they are. For example, a system update
                // followed by a plain merge gives an array whose first entry is a
                // vellavia_ExecuteMissingWebAPIAction request carrying the update as XML, and
                // whose second entry is the merge itself.
                IEnumerable<OrganizationRequest> requests = QueuedRequests.Select(r => r.System ? r.Request.WrapInAction(true, userId) : r.Request);
                return requests.Serialize();
            }
            else if (format == OutputFormat.WebApi)
            {
                List<WebApiRequest> requests = new List<WebApiRequest>();

                foreach (OrganizationRequestWithUser requestWithUser in QueuedRequests)
                {
                    // Checked before any type test, so a system request of any type, a merge
                    // included, goes through the default conversion with the user id.
                    if (requestWithUser.System)
                    {
                        requests.Add(requestWithUser.Request.ToDefaultWebApiRequest(true, userId));
                        continue;
                    }

                    MergeRequest merge = requestWithUser.Request as MergeRequest;
                    // Each converter may return more than one Web API request for a single SDK
                    // request, so the results are added as ranges.
                    if (merge != null)
                    {
                        requests.AddRange(merge.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    UpdateRequest update = requestWithUser.Request as UpdateRequest;
                    if (update != null)
                    {
                        requests.AddRange(update.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    CreateRequest create = requestWithUser.Request as CreateRequest;
                    if (create != null)
                    {
                        requests.AddRange(create.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    LoseOpportunityRequest loseOpp = requestWithUser.Request as LoseOpportunityRequest;
                    if (loseOpp != null)
                    {
                        requests.AddRange(loseOpp.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    AssociateRequest associate = requestWithUser.Request as AssociateRequest;
                    if (associate != null)
                    {
                        requests.AddRange(associate.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    DisassociateRequest disassociate = requestWithUser.Request as DisassociateRequest;
                    if (disassociate != null)
                    {
                        requests.AddRange(disassociate.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    AddItemCampaignRequest addItemCampaign = requestWithUser.Request as AddItemCampaignRequest;
                    if (addItemCampaign != null)
                    {
                        requests.AddRange(addItemCampaign.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    AddItemCampaignActivityRequest addItemCampaignActivity = requestWithUser.Request as AddItemCampaignActivityRequest;
                    if (addItemCampaignActivity != null)
                    {
                        requests.AddRange(addItemCampaignActivity.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    QualifyLeadRequest qualifyLead = requestWithUser.Request as QualifyLeadRequest;
                    if (qualifyLead != null)
                    {
                        requests.AddRange(qualifyLead.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    // These two types use the default conversion without a user, unlike the system
                    // requests above.
                    if (requestWithUser.Request is RemoveItemCampaignRequest || requestWithUser.Request is RemoveItemCampaignActivityRequest)
                    {
                        requests.Add(requestWithUser.Request.ToDefaultWebApiRequest(false, Guid.Empty));
                        continue;
                    }

                    OrganizationRequest custom = requestWithUser.Request;
                    // Only this one custom action name is accepted; any other plain
                    // OrganizationRequest falls through.
                    if (custom != null && custom.RequestName == "vellavia_CreateAccountContactforLead")
                    {
                        requests.AddRange(custom.ToWebApiRequests(metadataCache));
                        continue;
                    }

                    // Any unmatched request aborts the whole conversion, so no partial JSON is
                    // returned.
                    throw new NotSupportedException();
                }

                return JsonConvert.SerializeObject(requests, Formatting.Indented);
            }

            // Reached for any format value other than the two handled above.
            throw new ArgumentOutOfRangeException(nameof(format));
        }
    }
}
