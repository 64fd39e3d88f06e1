using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.Models.QueueModels;
using Vellavia.DuplicateDetectionPlus.Models.MergeModels;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    // ReSharper disable once UnusedMember.Global
    public class MultiRecordQuickMergeQueue : IPlugin
    {
        /// <summary>
        /// Columns read for the master and each subordinate when the quick-merge result did not
        /// already supply the record. PerformMerge keeps only the names present in the table's
        /// metadata, because the set mixes the platform's masterid with custom columns.
        /// MergeSubordinate later reads the duplicate-detected id, masterid and statecode from
        /// these records, so dropping a name here changes what it can see.
        /// </summary>
        private static string[] minimalFieldsForMerging = new string[]
        {
            "vellavia_duplicatedetectedid",
            "masterid",
            "vellavia_masterid",
            "statecode"
        };

        /// <summary>
        /// Name of the duplicate-detected id attribute. PerformMerge uses it to clear the value on
        /// the master's update, and MergeSubordinate uses it to decide whether a subordinate needs
        /// it blanked.
        /// </summary>
        private const string vellavia_duplicatedetectedid = "vellavia_duplicatedetectedid";

        /// <summary>
        /// Plugin entry point for the custom message. It needs the OutputFormat, QuickMerge and
        /// JsonString input parameters and sets JsonResponse, falling back to an empty queue when
        /// the merge path returns null. Any exception from the parsing or the checks below
        /// propagates, and then no response is set.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            var context =  (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // The user service runs reads and privilege checks as the caller. The service created
            // with a null user id runs as the system user and is handed down for exclusion
            // lookups, extension lookups and tables where the caller lacks global rights.
            var org = serviceFactory.CreateOrganizationService(context.UserId);
            var adminOrg = serviceFactory.CreateOrganizationService(null);
            var metadataCache = new MetadataCache(org);
            // Enum.Parse matches the member name case-sensitively and throws on an unknown or
            // missing value, so a bad OutputFormat fails before any work is done.
            var outputFormat = (OutputFormat)Enum.Parse(typeof(OutputFormat), (string)context.InputParameters["OutputFormat"]);
            // Convert.ToBoolean accepts a boolean or a string such as "true"; a null parameter
            // value gives false.
            var quickMerge = Convert.ToBoolean(context.InputParameters["QuickMerge"]);
            var jsonString = (string)context.InputParameters["JsonString"];
            var json = JObject.Parse(jsonString);
            // A body with any LeadIds property, even one set to JSON null, takes the second path.
            // In that case the indexer returns a null-typed token rather than C# null.
            var isV1JsonFormat = json["LeadIds"] == null;
            QueueMultiRecordMergeDetails output;
            if (isV1JsonFormat)
            {
                #region V1 API
                //use the V1 parse to MergeRuleMaster
                var mergeRuleMaster = json.ToObject<MergeRuleMaster>();
                output = GetMultiRecordMergeQueue(context, org, adminOrg, metadataCache, mergeRuleMaster, null, quickMerge);
                #endregion
            }
            else
            {
                #region V2 API
                //use the V2 parse to LeadToContactAccountModel
                var advancedMergeDetails = json.ToObject<LeadToContactAccountModel>();
                // Dirty lead fields count only when the string is non-empty and not the literal
                // text "undefined". Otherwise FormattedDirtyFields stays unset, and the later
                // create-contact and create-account branches, which test it with null-conditional
                // access, do nothing.
                var convertLead = !string.IsNullOrEmpty(advancedMergeDetails.LeadDirtyFields) && advancedMergeDetails.LeadDirtyFields != "undefined";
                if (convertLead)
                {
                    // The dirty-field JSON is parsed, then its Values are converted in place to
                    // SDK types using lead metadata, so MapEntity later receives typed values.
                    advancedMergeDetails.FormattedDirtyFields = JsonConvert.DeserializeObject<DirtyFields>(advancedMergeDetails.LeadDirtyFields);
                    Serialization.FormToSdkTypes(org, metadataCache, "lead", advancedMergeDetails.FormattedDirtyFields.Values);
                }
                output = GetMultiRecordMergeQueue(context, org, adminOrg, metadataCache, null, advancedMergeDetails, quickMerge);
                #endregion
            }
            // PerformMerge returns null when a quick merge finds no master; the empty queue keeps
            // the response well-formed in that case.
            context.OutputParameters["JsonResponse"] = (output ?? new QueueMultiRecordMergeDetails()).Reformat(outputFormat, metadataCache, context.UserId);
        }

        /// <summary>
        /// Runs the privilege checks and then fills one queue with every request for the merge. A
        /// single merge group goes straight to PerformMerge. Lead details drive either a lead-only
        /// merge or this sequence: account creation, contact merge, account merge, then lead
        /// qualification. The leads are updated last because they read the contact and account
        /// RecordIds settled by the earlier steps.
        /// </summary>
        internal QueueMultiRecordMergeDetails GetMultiRecordMergeQueue(IPluginExecutionContext context, IOrganizationService org, IOrganizationService systemOrg, MetadataCache metadataCache, MergeRuleMaster mergeDetails, LeadToContactAccountModel advancedMergeDetails, bool quickMerge)
        {
            //do privilege checks
            var rolePrivileges = (RetrieveUserPrivilegesResponse)org.Execute(new RetrieveUserPrivilegesRequest
            {
                UserId = context.UserId
            });
            // Both checks throw on failure, so nothing is queued for a caller who fails
            // authentication or lacks the merge privilege.
            MultiRecordMergeDetailsAction.CheckAuthentication(context, systemOrg);
            CheckForMergePermissions(org, rolePrivileges.RolePrivileges);

            var output = new QueueMultiRecordMergeDetails();
            Guid targetId;
            if (mergeDetails != null)
            {
                // A single merge group needs none of the lead handling below; the out id is not
                // used on this path.
                return PerformMerge(context, org, systemOrg, metadataCache, mergeDetails, null, quickMerge, output, rolePrivileges, out targetId);
            }
            // Only the contact and account arrays are normalised. LeadIds is used as given, so the
            // Any() and Length calls below assume the body supplied it.
            ConvertNullToEmptyArrays(advancedMergeDetails);
            // This lead group is reused in two ways: for a lead-only merge, and as the primary
            // side of the contact and account quick merges, where GetMultiRecordMergeDetails
            // receives the lead IDs plus the contact or account candidates.
            var leadMergeDetails = new MergeRuleMaster
            {
                LogicalName = "lead",
                QuickMergeCandidateIds = advancedMergeDetails.LeadIds
            };
            //if just need to merge leads
            if ((
                    advancedMergeDetails.ContactDetails == null ||
                    (
                        !advancedMergeDetails.ContactDetails.QuickMergeCandidateIds.Any() &&
                        !advancedMergeDetails.ContactDetails.SubordinateIds.Any() &&
                        advancedMergeDetails.ContactDetails.RecordId == Guid.Empty
                    )
                ) &&
                (
                    advancedMergeDetails.AccountDetails == null ||
                    (
                        !advancedMergeDetails.AccountDetails.QuickMergeCandidateIds.Any() &&
                        !advancedMergeDetails.AccountDetails.SubordinateIds.Any() &&
                        advancedMergeDetails.AccountDetails.RecordId == Guid.Empty
                    )
                ) &&
                advancedMergeDetails.LeadIds.Length > 1
            )
            {
                // Reached only when nothing is chosen for contact or account and there are at
                // least two leads, e.g. LeadIds of length 3 with empty contact and account
                // details. The leads are merged and returned without qualification.
                return PerformMerge(context, org, systemOrg, metadataCache, leadMergeDetails, null, quickMerge, output, rolePrivileges, out targetId);
            }
            //Check to see if the account needs best guessing because the information was merged into the lead form
            if ((
                    advancedMergeDetails.AccountDetails == null
                    || (
                        advancedMergeDetails.AccountDetails.RecordId == Guid.Empty
                        && advancedMergeDetails.AccountDetails.QuickMergeCandidateIds.Length == 0
                    )
                )
                && advancedMergeDetails.LeadIds.Any()
            )
            {
                // No account was chosen, so the leads are run through the merge-details builder
                // with account as the secondary table and no account IDs. This yields a best-guess
                // master whose rows can seed a new account.
                var mergeRule = new MultiRecordMergeDetailsAction();
                var leadMerge = mergeRule.GetMultiRecordMergeDetails(
                    context,
                    org,
                    systemOrg,
                    metadataCache,
                    "lead",
                    context.UserId,
                    advancedMergeDetails.LeadIds,
                    "account",
                    null,
                    null,
                    false,
                    false);
                var leadMergeMaster = leadMerge.BestGuessMaster;
                // A new account is proposed only when the best guess has a non-empty name row. For
                // example, rows with name "" or with no name key leave AccountDetails as it was.
                var doesMasterHaveName = leadMergeMaster != null
                    && leadMergeMaster.Rows.ContainsKey("name")
                    && !string.IsNullOrEmpty((string)leadMergeMaster.Rows["name"]);
                //the lead has a company name so use that
                if (doesMasterHaveName)
                {
                    // RecordId and both ID arrays are empty, so the account-creation block below
                    // matches this group and the subordinate and quick-merge blocks further down
                    // skip it.
                    advancedMergeDetails.AccountDetails = new MergeRuleMaster
                    {
                        Rows = leadMergeMaster.Rows,
                        SubordinateIds = new Guid[0],
                        QuickMergeCandidateIds = new Guid[0],
                        RecordId = Guid.Empty
                    };
                }
            }
            var shouldCreateContact = false;
            if ((
                    advancedMergeDetails.ContactDetails == null
                    || (
                        advancedMergeDetails.ContactDetails.RecordId == Guid.Empty
                        && advancedMergeDetails.ContactDetails.QuickMergeCandidateIds.Length == 0
                    )
                )
                && advancedMergeDetails.LeadIds.Any()
            )
            {
                // A contact is requested from qualification only when none was chosen or matched
                // and there are leads. Each lead is still checked for a first or last name before
                // QualifyLead is asked to create one.
                shouldCreateContact = true;
            }

            //Check to see if the account needs to be created
            if (advancedMergeDetails.AccountDetails?.Rows?.Count > 0 &&
                advancedMergeDetails.AccountDetails.RecordId == Guid.Empty &&
                advancedMergeDetails.AccountDetails.QuickMergeCandidateIds.Length == 0
            )
            {
                // Queues the custom create-account-and-contact action with the parsed account
                // fields and the comma-joined lead IDs. With an empty target Id,
                // ParseUpdateContent skips the comparison against a stored record, so every
                // updatable field in the rows reaches the new account.
                output.AddRequest(
                    new OrganizationRequest("vellavia_CreateAccountContactforLead")
                    {
                        Parameters =
                        {
                            ["Account"] = advancedMergeDetails.AccountDetails?.Rows?.Count > 0 &&
                                          advancedMergeDetails.AccountDetails.RecordId == Guid.Empty
                                ? ParseUpdateContent(
                                    org,
                                    Guid.Empty,
                                    metadataCache.GetEntityMetadata("account"),
                                    new EntityReference("account"),
                                    advancedMergeDetails.AccountDetails.Rows)
                                : null,
                            ["Contact"] = null,
                            ["LeadIds"] = string.Join(",", advancedMergeDetails.LeadIds),
                            ["AccountId"] = null,
                            ["ContactId"] = advancedMergeDetails.ContactDetails == null || advancedMergeDetails.ContactDetails.RecordId == Guid.Empty
                                ? null
                                : new EntityReference("contact", advancedMergeDetails.ContactDetails.RecordId)
                        }
                    }, false);
            }
            if (advancedMergeDetails.ContactDetails?.Rows?.Count > 0 &&
                advancedMergeDetails.ContactDetails.SubordinateIds.Length == 0 &&
                advancedMergeDetails.ContactDetails.RecordId != Guid.Empty
            )
            {
                // A chosen contact that only needs its own fields changed gets a single Guid.Empty
                // subordinate. PerformMerge passes it to MergeSubordinate, which treats Guid.Empty
                // as an update of the master only.
                advancedMergeDetails.ContactDetails.SubordinateIds = new[]
                {
                    Guid.Empty
                };
            }
            //Contact merge
            if (advancedMergeDetails.ContactDetails != null)
            {
                //merge into primary
                if (advancedMergeDetails.ContactDetails.SubordinateIds.Any())
                {
                    //Ignore fields sent for the lead
                    advancedMergeDetails.ContactDetails.Rows = advancedMergeDetails.ContactDetails.Rows
                        .Where(r => !r.Key.Contains("."))
                        .ToDictionary(t => t.Key, t => t.Value);
                    // Runs with quickMerge false, so the contact's own RecordId, SubordinateIds
                    // and filtered Rows are used as chosen. The exclusion check applies unless the
                    // group has IgnoreExclusions set.
                    PerformMerge(context, org, systemOrg, metadataCache, advancedMergeDetails.ContactDetails, null, false, output, rolePrivileges, out targetId);
                }
                //merge in quickmerge groups
                if (advancedMergeDetails.ContactDetails.QuickMergeCandidateIds.Any())
                {
                    //the master contribution is from the lead merge rules
                    PerformMerge(context, org, systemOrg, metadataCache, leadMergeDetails, advancedMergeDetails.ContactDetails, true, output, rolePrivileges, out targetId);
                    // targetId is the RecordId of the quick merge's best-guess master, or
                    // Guid.Empty when none was found. It becomes the contact only when none was
                    // chosen, so the leads below are pointed at it.
                    if (advancedMergeDetails.ContactDetails.RecordId == Guid.Empty && targetId != Guid.Empty)
                    {
                        advancedMergeDetails.ContactDetails.RecordId = targetId;
                    }
                }
            }

            //Account Merge

            if (advancedMergeDetails.AccountDetails?.Rows?.Count > 0 &&
                advancedMergeDetails.AccountDetails.SubordinateIds.Length == 0 &&
                advancedMergeDetails.AccountDetails.RecordId != Guid.Empty
            )
            {
                // Same single Guid.Empty subordinate as for the contact, so an existing account
                // with edited fields gets an update without any merge.
                advancedMergeDetails.AccountDetails.SubordinateIds = new[]
                {
                    Guid.Empty
                };
            }
            if (advancedMergeDetails.AccountDetails != null)
            {
                //merge into primary
                if (advancedMergeDetails.AccountDetails.SubordinateIds.Any())
                {
                    // Unlike the contact group, the account rows are passed to PerformMerge
                    // without removing keys that contain a dot.
                    PerformMerge(context, org, systemOrg, metadataCache, advancedMergeDetails.AccountDetails, null, false, output, rolePrivileges, out targetId);
                }
                //merge in quickmerge groups
                if (advancedMergeDetails.AccountDetails.QuickMergeCandidateIds.Any())
                {
                    PerformMerge(context, org, systemOrg, metadataCache, leadMergeDetails, advancedMergeDetails.AccountDetails, true, output, rolePrivileges, out targetId);
                    // As for contacts, a quick-merged master becomes the account only when none
                    // was chosen, so the leads below are pointed at it.
                    if (advancedMergeDetails.AccountDetails.RecordId == Guid.Empty && targetId != Guid.Empty)
                    {
                        advancedMergeDetails.AccountDetails.RecordId = targetId;
                    }
                }
            }
            //QualifyLead on all leads
            if (advancedMergeDetails.LeadIds.Any())
            {
                // Each lead gets an optional update pointing it at the settled account and
                // contact, then a QualifyLead request. Both are added per lead, so a lead's links
                // are queued before it is qualified.
                foreach (var leadId in advancedMergeDetails.LeadIds)
                {
                    var lead = new Entity("lead", leadId);
                    if (advancedMergeDetails.AccountDetails != null && advancedMergeDetails.AccountDetails.RecordId != Guid.Empty)
                    {
                        lead["parentaccountid"] = new EntityReference("account", advancedMergeDetails.AccountDetails.RecordId);
                    }
                    if (advancedMergeDetails.ContactDetails != null && advancedMergeDetails.ContactDetails.RecordId != Guid.Empty)
                    {
                        lead["parentcontactid"] = new EntityReference("contact", advancedMergeDetails.ContactDetails.RecordId);
                    }
                    // The update is queued only when an account or contact id was set; a bare id
                    // with no attributes is left out.
                    if (lead.Attributes.Count > 0)
                    {
                        var request = new UpdateRequest
                        {
                            Target = lead
                        };
                        output.AddRequest(request, false);
                    }
                    var createContactIfNameIsProvided = shouldCreateContact;
                    if (createContactIfNameIsProvided)
                    {
                        // Reads the lead through the user service. A lead with neither first nor
                        // last name, e.g. only a company name, is qualified without creating a
                        // contact.
                        var leadName = org.Retrieve("lead", lead.Id,
                            new ColumnSet("firstname", "lastname"));
                        if (leadName.GetAttributeValue<string>("firstname") == null &&
                            leadName.GetAttributeValue<string>("lastname") == null)
                        {
                            createContactIfNameIsProvided = false;
                        }
                    }

                    // Accounts are never created by qualification here; any new account was
                    // requested earlier through the custom action.
                    var qualifyRequest = new QualifyLeadRequest
                    {
                        LeadId = lead.ToEntityReference(),
                        CreateAccount = false,
                        CreateContact = createContactIfNameIsProvided,
                        CreateOpportunity = false,
                        Status = new OptionSetValue(3)
                    };

                    // The optional SuppressDuplicateDetection parameter stops the platform's
                    // duplicate detection from blocking records created by qualification.
                    qualifyRequest.Parameters["SuppressDuplicateDetection"] = true;
                    output.AddRequest(qualifyRequest, false);
                }
            }
            else if (advancedMergeDetails.ContactDetails == null &&
                     ((advancedMergeDetails.FormattedDirtyFields?.Values.ContainsKey("firstname") ?? false) ||
                      (advancedMergeDetails.FormattedDirtyFields?.Values.ContainsKey("lastname") ?? false)))
            {
                //create contact if none are selected and a new name is specified
                var contact = new Entity(Contact.EntityLogicalName);
                // Reached only when there are no leads and no contact was chosen, but a first or
                // last name was typed. MapEntity copies the lead-form values onto the new contact.
                OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", contact, advancedMergeDetails.FormattedDirtyFields.Values);
                if (advancedMergeDetails.AccountDetails != null && advancedMergeDetails.AccountDetails.RecordId != Guid.Empty)
                {
                    var accountEntity = new Entity("account", advancedMergeDetails.AccountDetails.RecordId);
                    // The new contact is parented to the chosen or matched account when one
                    // exists.
                    contact["parentcustomerid"] = accountEntity.ToEntityReference();
                }

                var createRequest = new CreateRequest
                {
                    Target = contact
                };
                output.AddRequest(createRequest, false);
            }
            else if (advancedMergeDetails.AccountDetails == null &&
                     advancedMergeDetails.FormattedDirtyFields?.Values.ContainsKey("companyname") == true)
            {
                //create account if none are selected and a new name is specified
                var account = new Entity(Account.EntityLogicalName);
                // Reached only when there are no leads, no account was chosen, a company name was
                // typed, and the contact branch above did not run. The custom action gets the
                // mapped account and no lead IDs.
                OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", account, advancedMergeDetails.FormattedDirtyFields.Values);
                output.AddRequest(
                    new OrganizationRequest("vellavia_CreateAccountContactforLead")
                    {
                        Parameters =
                        {
                            ["Account"] = account,
                            ["Contact"] = null,
                            ["LeadIds"] = null,
                            ["AccountId"] = null,
                            ["ContactId"] = advancedMergeDetails.ContactDetails == null || advancedMergeDetails.ContactDetails.RecordId == Guid.Empty
                                ? null
                                : new EntityReference("contact", advancedMergeDetails.ContactDetails.RecordId)
                        }
                    }, false);
            }
            return output;
        }

        /// <summary>
        /// Replaces null SubordinateIds and QuickMergeCandidateIds on the contact and account
        /// groups with empty arrays, so the Any() and Length checks in GetMultiRecordMergeQueue
        /// don't throw. Null groups are left null.
        /// </summary>
        private void ConvertNullToEmptyArrays(LeadToContactAccountModel advancedMergeDetails)
        {
            if (advancedMergeDetails.ContactDetails != null)
            {
                if (advancedMergeDetails.ContactDetails.SubordinateIds == null)
                {
                    advancedMergeDetails.ContactDetails.SubordinateIds = new Guid[0];
                }
                if (advancedMergeDetails.ContactDetails.QuickMergeCandidateIds == null)
                {
                    advancedMergeDetails.ContactDetails.QuickMergeCandidateIds = new Guid[0];
                }
            }
            if (advancedMergeDetails.AccountDetails != null)
            {
                if (advancedMergeDetails.AccountDetails.SubordinateIds == null)
                {
                    advancedMergeDetails.AccountDetails.SubordinateIds = new Guid[0];
                }
                if (advancedMergeDetails.AccountDetails.QuickMergeCandidateIds == null)
                {
                    advancedMergeDetails.AccountDetails.QuickMergeCandidateIds = new Guid[0];
                }
            }
        }

        /// <summary>
        /// Queues the requests that merge one group into its master, returns the same output and
        /// sets recordId to the master's id. With quickMerge set, the group is first replaced by
        /// the best-guess master built from the candidate IDs; an empty result returns null with
        /// recordId Guid.Empty. Rows become one update entity, and each subordinate then goes
        /// through MergeSubordinate.
        /// </summary>
        private QueueMultiRecordMergeDetails PerformMerge(
            IPluginExecutionContext context,
            IOrganizationService org,
            IOrganizationService systemOrg,
            MetadataCache metadataCache, 
            MergeRuleMaster mergeDetails, 
            MergeRuleMaster secondaryMergeDetails,
            bool quickMerge, 
            QueueMultiRecordMergeDetails output, RetrieveUserPrivilegesResponse privileges, out Guid recordId)
        {
            // Entities already loaded by the quick-merge builder, reused below so the master and
            // subordinates are not fetched again.
            var primaryMergedEntitiesList = new List<Entity>();
            if (quickMerge)
            {
                var mergeRule = new MultiRecordMergeDetailsAction();
                var mergeResult = mergeRule.GetMultiRecordMergeDetails(context,
                    org,
                    systemOrg,
                    metadataCache,
                    mergeDetails.LogicalName.ToLower(),
                    context.UserId,
                    mergeDetails.QuickMergeCandidateIds,
                    secondaryMergeDetails?.LogicalName.ToLower(),
                    secondaryMergeDetails?.QuickMergeCandidateIds
                    , null,
                    false,
                    true);
                // From here the best guess replaces the caller's group, so its RecordId,
                // SubordinateIds and Rows drive the rest of the method.
                mergeDetails = mergeResult.BestGuessMaster;
                if (mergeResult.EntityDetails != null)
                {
                    primaryMergedEntitiesList = mergeResult.EntityDetails;
                }

                if (mergeDetails == null)
                {
                    recordId = Guid.Empty;
                    return null;
                }
                // Quick-merge groups skip the exclusion check below.
                mergeDetails.IgnoreExclusions = true;
                // Publishes the subordinate IDs joined with semicolons, e.g. two IDs give
                // "id1;id2". A later quick merge in the same execution overwrites the value.
                context.SharedVariables["QuickMergeSubordinates"] = string.Join(";", mergeDetails.SubordinateIds);
            }

            var entityMergeDetails = new ExtensionEntityMergeDetails();
            if (!mergeDetails.IgnoreExclusions)
            {
                // The group is the subordinates plus the master; Union drops repeats, so a master
                // also listed as a subordinate is checked once.
                var mergingRecordIds = mergeDetails.SubordinateIds.Union(new[] { mergeDetails.RecordId }).ToList();
                foreach (var id in mergingRecordIds)
                {
                    // Exclusions are read through the system service as id strings and compared
                    // case-insensitively with every other member. A match only adds a warning and
                    // the merge is still queued; the same text is added once for each member whose
                    // exclusions list another member.
                    var exclusions = DeDupePlusRulesHelper.GetDuplicateExclusions(systemOrg, id.ToString());
                    if (exclusions.Any())
                    {
                        var notMerging = mergingRecordIds.Where(i => i != id).ToList();
                        foreach (var otherId in notMerging)
                        {
                            var isExcluded = exclusions.Any(e => e.Equals(otherId.ToString(), StringComparison.InvariantCultureIgnoreCase));
                            if (isExcluded)
                            {
                                output.Warnings.Add("This group contains an existing exclusion");
                            }
                        }
                    }
                }
            }

            // When the table has the duplicate-detected id attribute, the master's rows get it as
            // null so the master's update clears it. ParseUpdateContent drops it again when the
            // stored value is already empty, either as an equal null or as a null column that
            // Retrieve did not return.
            var attr = metadataCache.GetEntityMetadata(mergeDetails.LogicalName).GetAttribute(vellavia_duplicatedetectedid);
            if (attr != null)
            {
                if (mergeDetails.Rows == null)
                {
                    mergeDetails.Rows = new Dictionary<string, object>();
                }
                mergeDetails.Rows[vellavia_duplicatedetectedid] = null;
            }
            Entity targetMergeEntity = null;
            if (mergeDetails.Rows != null && mergeDetails.Rows.Any())
            {
                // Rows count as extension data only when the group names a lookup field and at
                // least one key contains a dot.
                var isExtensionEntity = !string.IsNullOrEmpty(mergeDetails.ExtensionEntityLookupField) && mergeDetails.Rows.Any(r => r.Key.Contains("."));
                if (isExtensionEntity)
                {
                    // The master's lookup is read through the system service. When the lookup is
                    // empty, no extension update is queued, but the dotted keys are still removed
                    // from the master's rows below.
                    var masterRecordImproperExtension = systemOrg.Retrieve(mergeDetails.LogicalName, mergeDetails.RecordId, new ColumnSet(mergeDetails.ExtensionEntityLookupField));
                    if (masterRecordImproperExtension.GetAttributeValue<EntityReference>(mergeDetails.ExtensionEntityLookupField) != null)
                    {
                        entityMergeDetails.HasExtension = true;
                        //set the master
                        entityMergeDetails.MasterRecordId = masterRecordImproperExtension.GetAttributeValue<EntityReference>(mergeDetails.ExtensionEntityLookupField).Id;
                        entityMergeDetails.LogicalName = masterRecordImproperExtension.GetAttributeValue<EntityReference>(mergeDetails.ExtensionEntityLookupField).LogicalName;
                        //set the subordinates
                        entityMergeDetails.ExtensionSubordinateIds = new List<Guid>();
                        // Subordinates whose lookup is empty are skipped, so
                        // ExtensionSubordinateIds can be shorter than SubordinateIds.
                        foreach (var id in mergeDetails.SubordinateIds)
                        {
                            var subordinate = systemOrg.Retrieve(mergeDetails.LogicalName, id, new ColumnSet(mergeDetails.ExtensionEntityLookupField));
                            if (subordinate.GetAttributeValue<EntityReference>(mergeDetails.ExtensionEntityLookupField) != null)
                            {
                                entityMergeDetails.ExtensionSubordinateIds.Add(subordinate.GetAttributeValue<EntityReference>(mergeDetails.ExtensionEntityLookupField).Id);
                            }
                        }
                        //get the extension entity info
                        var contactInfo = mergeDetails.Rows.Where(r => r.Key.Contains(".")).ToList();
                        entityMergeDetails.Rows = new Dictionary<string, object>();
                        foreach (var info in contactInfo)
                        {
                            // Everything up to the first dot is dropped, e.g. "parent.firstname"
                            // becomes "firstname" and "a.b.c" becomes "b.c".
                            var idx = info.Key.IndexOf(".", StringComparison.Ordinal);
                            if (idx > -1)
                            {
                                entityMergeDetails.Rows.Add(info.Key.Substring(idx + 1), info.Value);
                            }
                            else
                            {
                                entityMergeDetails.Rows.Add(info.Key, info.Value);
                            }
                        }

                        // Parsed against the extension table's metadata and compared with its
                        // stored values, so only changed fields remain and the update below is
                        // skipped when nothing changed.
                        entityMergeDetails.UpdatedEntity = ParseUpdateContent(
                            org,
                            context.UserId,
                            metadataCache.GetEntityMetadata(entityMergeDetails.LogicalName),
                            new EntityReference(entityMergeDetails.LogicalName,
                                entityMergeDetails.MasterRecordId),
                            entityMergeDetails.Rows);
                        if (entityMergeDetails.UpdatedEntity.Attributes.Count > 0)
                        {
                            output.AddRequest(new UpdateRequest
                            {
                                Target = entityMergeDetails.UpdatedEntity
                            }, false);
                        }
                    }
                    //remove the info from the origin merge
                    var originMergeInfo = mergeDetails.Rows.Where(r => !r.Key.Contains(".")).ToList();
                    // The master's rows keep only keys without a dot, so ParseUpdateContent below
                    // only sees the master table's own attributes.
                    mergeDetails.Rows = originMergeInfo.ToDictionary(x => x.Key, x => x.Value);

                }

                // Built only when rows remain; null Rows or an empty dictionary leave
                // targetMergeEntity null, and MergeSubordinate then makes a bare master entity.
                targetMergeEntity = ParseUpdateContent(
                    org,
                    context.UserId,
                    metadataCache.GetEntityMetadata(mergeDetails.LogicalName),
                    new EntityReference(mergeDetails.LogicalName,
                        mergeDetails.RecordId),
                    mergeDetails.Rows);
            }
            // The merged status comes from the merge configuration row for this table. With no row
            // or no value it is -1, which GetMergedStateCode turns into state 1; otherwise the
            // state is read from that status option's metadata.
            var mergedStatusCode = GetMergedStatusCode(systemOrg, mergeDetails.LogicalName);
            var mergedStateCode = GetMergedStateCode(metadataCache, mergeDetails.LogicalName, mergedStatusCode);
            //in cases where only the master record is receiving an update then make sure to
            //send the update even though there are no actual merges being done
            //e.g. account/contact merges
            if (!mergeDetails.SubordinateIds.Any() && targetMergeEntity != null &&
                targetMergeEntity.Attributes.Any())
            {
                // For example, a group with a RecordId, no subordinates and a changed name gets
                // one Guid.Empty subordinate, and MergeSubordinate then queues just the master's
                // update.
                mergeDetails.SubordinateIds = new[]
                {
                    Guid.Empty
                };
            }
            var targetMetadata = metadataCache.GetEntityMetadata(mergeDetails.LogicalName);
            var fieldsToRetrieve = new List<string>();
            foreach (var field in minimalFieldsForMerging)
            {
                if (targetMetadata.Attributes.Any(a => a.LogicalName == field))
                {
                    fieldsToRetrieve.Add(field);
                }
            }
            // SingleOrDefault expects at most one loaded entity per id. When the master wasn't
            // loaded, it is fetched through the user service with the filtered columns.
            var targetMerge = primaryMergedEntitiesList.SingleOrDefault(e => e.Id == mergeDetails.RecordId);
            if (targetMerge == null)
            {
                targetMerge = org.Retrieve(mergeDetails.LogicalName, mergeDetails.RecordId,
                    new ColumnSet(fieldsToRetrieve.ToArray()));
            }
            foreach (var subordinateId in mergeDetails.SubordinateIds)
            {
                var subordinateEntity = primaryMergedEntitiesList.SingleOrDefault(e => e.Id == subordinateId);
                // Guid.Empty is never fetched; MergeSubordinate returns for it before touching the
                // subordinate entity.
                if (subordinateEntity == null && subordinateId != Guid.Empty)
                {
                    subordinateEntity = org.Retrieve(mergeDetails.LogicalName, subordinateId,
                        new ColumnSet(fieldsToRetrieve.ToArray()));
                }
                // Null ignore names mean no relationship is excluded on the grounds that it is
                // already being moved elsewhere.
                MergeSubordinate(
                    org, 
                    systemOrg,
                    metadataCache, 
                    mergeDetails.LogicalName, 
                    mergeDetails.RecordId, 
                    subordinateId, 
                    targetMergeEntity,
                    mergedStateCode,
                    mergedStatusCode,
                    privileges.RolePrivileges,null,null,
                    output,
                    targetMerge,
                    subordinateEntity);
                // The field changes travel with the first subordinate only, and later ones get a
                // bare master entity. With three subordinates, for example, the rows are applied
                // once, not three times.
                targetMergeEntity = new Entity(mergeDetails.LogicalName)
                {
                    Id = mergeDetails.RecordId
                };
            }
            recordId = mergeDetails.RecordId;
            return output;
        }

        /// <summary>
        /// Looks up the prvMerge privilege id with NoLock and throws unless one of the caller's
        /// role privileges has that id. The privilege depth is not checked, so any depth passes.
        /// </summary>
        private void CheckForMergePermissions(IOrganizationService org, RolePrivilege[] privileges)
        {
            var mergeQuery = new QueryExpression("privilege")
            {
                NoLock = true
            };
            mergeQuery.Criteria.AddCondition("name", ConditionOperator.Equal, "prvMerge");
            var prvMerge = org.RetrieveMultiple(mergeQuery).Entities[0].Id;
            //don't have privilege to merge
            if (!privileges.Any(rp =>
                rp.PrivilegeId == prvMerge))
            {
                throw new InvalidPluginExecutionException("You do not have permission to merge records");
            }
        }


        /// <summary>
        /// Maps a merged status to its state: -1 gives 1. Otherwise the state is taken from the
        /// statuscode option with that value, e.g. a status option whose metadata State is 1 gives
        /// 1. A value missing from the option set throws.
        /// </summary>
        private int GetMergedStateCode(MetadataCache metadataCache, string targetName, int statusCode)
        {
            if (statusCode == -1)
            {
                return 1;
            }
            var statusCodeAttribute = (StatusAttributeMetadata)metadataCache.GetEntityMetadata(targetName).GetAttribute("statuscode");
            foreach (var option in statusCodeAttribute.OptionSet.Options)
            {
                if (option.Value == statusCode)
                {
                    return (int)((StatusOptionMetadata)option).State;
                }
            }
            throw new InvalidPluginExecutionException($"No Status Reason with value {statusCode} exists in {targetName}");
        }

        /// <summary>
        /// Reads the merged status from the merge configuration row whose name equals the table's
        /// logical name. SingleOrDefault throws if more than one row matches; a missing row or
        /// missing value returns -1.
        /// </summary>
        private int GetMergedStatusCode(IOrganizationService org, string logicalName)
        {
            var config = new QueryByAttribute("vellavia_entitymergeconfiguration")
            {
                ColumnSet = new ColumnSet("vellavia_mergedstatuscode")
            };
            config.AddAttributeValue("vellavia_name", logicalName);
            var entityConfig = org.RetrieveMultiple(config).Entities.SingleOrDefault();
            if (entityConfig == null)
            {
                return -1;
            }
            if (!entityConfig.Contains("vellavia_mergedstatuscode"))
            {
                return -1;
            }
            return entityConfig.GetAttributeValue<int>("vellavia_mergedstatuscode");
        }

        /// <summary>
        /// Queues the requests that fold one subordinate into the master. Guid.Empty means update
        /// only. Account, contact, lead and incident use the platform MergeRequest after resetting
        /// inactive states. Every other table has its one-to-many children, many-to-many links and
        /// party lists moved by hand, and the subordinate is then deactivated and linked to the
        /// master.
        /// </summary>
        private void MergeSubordinate(
            IOrganizationService org,
            IOrganizationService systemOrg,
            MetadataCache metadataCache,
            string targetName,
            Guid targetId,
            Guid subordinateId,
            Entity updatedEntity,
            int state,
            int status,
            RolePrivilege[] privileges,
            string ignoreReferencedEntityName,
            string ignoreReferencedAttributeName,
            QueueMultiRecordMergeDetails output,
            Entity targetEntity,
            Entity subordinateEntity)
        {
            // Guid.Empty is the update-only marker set by GetMultiRecordMergeQueue and
            // PerformMerge; only the master's changed fields are sent, if any.
            if (subordinateId == Guid.Empty)
            {
                if (updatedEntity?.Attributes.Count > 0)
                {
                    var updateRequest = new UpdateRequest
                    {
                        Target = updatedEntity
                    };
                    output.AddRequest(updateRequest, false);
                }
                return;
            }

            // Later subordinates get a bare master from PerformMerge, and a null one is replaced
            // too. This lets the code below read Attributes and gives the MergeRequest an
            // UpdateContent.
            if (updatedEntity == null)
            {
                updatedEntity = new Entity(targetName)
                {
                    Id = targetId
                };
            }

            // A subordinate carrying a duplicate-detected id has it cleared by its own update,
            // queued before the merge requests.
            if (!string.IsNullOrEmpty(subordinateEntity.GetAttributeValue<string>(vellavia_duplicatedetectedid)))
            {
                BlankDuplicateDetectedId(targetName, subordinateId, output);
                //to unmatch              
            }

            // A subordinate equal to the master is not merged into itself; only the field update
            // is queued, and only when there are fields.
            if (targetId == subordinateId &&
                updatedEntity.Attributes.Count > 0)
            {
                var updateRequest = new UpdateRequest
                {
                    Target = updatedEntity
                };
                output.AddRequest(updateRequest, false);
            }
            else if (targetName == "account" ||
                     targetName == "contact" ||
                     targetName == "lead" ||
                     targetName == "incident")
            {
                // A subordinate whose masterid already points at this master gets no reactivation
                // and no merge; only the master's update is sent.
                var subMasterId = subordinateEntity.GetAttributeValue<EntityReference>("masterid");
                if (subMasterId != null && subMasterId.Id == targetId)
                {
                    //don't de-activate if they are already de-activated, e.g. incident resolve should be honoured
                    if (updatedEntity.Attributes.Count > 0)
                    {
                        var updateRequest = new UpdateRequest
                        {
                            Target = updatedEntity
                        };
                        output.AddRequest(updateRequest, false);
                    }
                    return;
                }
                // Any state other than 0 on the master or the subordinate is reset to statecode 0
                // with statuscode -1 before the merge request, master first. Both entities must
                // carry statecode for these checks.
                if (targetEntity.GetAttributeValue<OptionSetValue>("statecode").Value != 0)
                {
                    var targetUpdate = new Entity(targetName, targetId)
                    {
                        ["statecode"] = new OptionSetValue(0),
                        ["statuscode"] = new OptionSetValue(-1)
                    };
                    var targetUpdateRequest = new UpdateRequest
                    {
                        Target = targetUpdate
                    };
                    output.AddRequest(targetUpdateRequest, false);
                }
                if (subordinateEntity.GetAttributeValue<OptionSetValue>("statecode").Value != 0)
                {
                    var sourceUpdate = new Entity(targetName, subordinateEntity.Id)
                    {
                        ["statecode"] = new OptionSetValue(0),
                        ["statuscode"] = new OptionSetValue(-1)
                    };
                    var sourceUpdateRequest = new UpdateRequest
                    {
                        Target = sourceUpdate
                    };
                    output.AddRequest(sourceUpdateRequest, false);
                }
                // The platform merge gets the master's field changes as UpdateContent and skips
                // parenting checks.
                var merge = new MergeRequest
                {
                    Target = new EntityReference(targetName, targetId),
                    SubordinateId = subordinateId,
                    UpdateContent = updatedEntity,
                    PerformParentingChecks = false
                };
                output.AddRequest(merge, false);
                //incidents need the master updated after the merge too
                if (targetName == "incident" && updatedEntity.Attributes.Count > 0)
                {
                    var updateRequest = new UpdateRequest
                    {
                        Target = updatedEntity
                    };
                    output.AddRequest(updateRequest, false);
                }
            }
            else
            {
                //relate attributes to the master
                foreach (var relationship in metadataCache.GetEntityMetadata(targetName).OneToManyRelationships)
                {
                    if (relationship.ReferencingEntity.StartsWith("new_"))
                    {
                        //ignore temp solution entities
                        continue;
                    }
                    if (relationship.ReferencingEntity == "mailboxtrackingfolder")
                    {
                        //ignore folder tracking as it's used solely for the rule
                        continue;
                    }
                    if (relationship.ReferencingEntity == "postrole" &&
                        relationship.ReferencingAttribute == "postregardingid")
                    {
                        //ignore the role post as it cascades with the post
                        continue;
                    }
                    
                    // Post-regarding rows, async operations, bulk operation origins, SharePoint
                    // document regarding links and competitor addresses are skipped the same way,
                    // so those rows keep pointing at the subordinate.
                    if (relationship.ReferencingEntity == "postregarding")
                    {
                        continue;
                    }
                    if (relationship.ReferencingEntity == "activitypointer" &&
                        relationship.ReferencingAttribute == "objectid")
                    {
                        //don't move these records as they are pointers and the actual activity will move
                        continue;
                    }
                    if (relationship.ReferencingEntity == "activityparty")
                    {
                        //don't move these directly, the activity will move causing the parties
                        continue;
                    }
                    if (relationship.ReferencingEntity == "asyncoperation" &&
                        relationship.ReferencingAttribute == "regardingobjectid")
                    {
                        continue;
                    }
                    if (relationship.ReferencingEntity == "bulkoperation" &&
                        relationship.ReferencingAttribute == "originatingbulkoperationid")
                    {
                        continue;
                    }
                    if (relationship.ReferencingEntity == "sharepointdocument" &&
                        relationship.ReferencingAttribute == "regardingobjectid")
                    {
                        continue;
                    }
                    if (relationship.ReferencingEntity == "competitoraddress")
                    {
                        continue;
                    }
                    // PerformMerge passes null for both names, so from there this only matches a
                    // relationship whose referencing entity and attribute are both null.
                    if (relationship.ReferencingEntity == ignoreReferencedEntityName &&
                        relationship.ReferencingAttribute == ignoreReferencedAttributeName)
                    {
                        //the field is already being moved off from another override
                        continue;
                    }
                    var referencingEntity = metadataCache.GetEntityMetadata(relationship.ReferencingEntity);
                    var referencingAttribute = referencingEntity.GetAttribute(relationship.ReferencingAttribute);
                    // IsValidForUpdate is nullable: only an explicit false skips the lookup, and
                    // null counts as updatable.
                    if (referencingAttribute.IsValidForUpdate == false)
                    {
                        //skip if the attribute is invalid for updates
                        continue;
                    }
                    var otherEntityName = relationship.ReferencingEntity;
                    // Children are read and moved through the user service when the caller has
                    // global read, write and append on the child table, otherwise through the
                    // system service. The flag passed to MoveChildRecords records which one it
                    // was.
                    var otherOrg = GetPrivilegedOrg(org, systemOrg, otherEntityName, privileges);
                    var query = new QueryByAttribute(relationship.ReferencingEntity);
                    query.AddAttributeValue(relationship.ReferencingAttribute, subordinateId);
                    // State and status columns are fetched only when the child table has a
                    // statecode; MoveChildRecords needs them to reopen completed or canceled
                    // activities.
                    if (referencingEntity.GetAttribute("statecode") != null)
                    {
                        query.ColumnSet = new ColumnSet("statecode", "statuscode");
                    }

                    // Children are read 100 per page. Each page is moved before the next is
                    // fetched with the returned paging cookie.
                    query.PageInfo = new PagingInfo
                    {
                        PageNumber = 1,
                        Count = 100,
                        ReturnTotalRecordCount = false
                    };
                    var results = otherOrg.RetrieveMultiple(query);
                    MoveChildRecords(metadataCache, otherOrg == systemOrg, results, relationship, new EntityReference(targetName, targetId), output);
                    while (results.MoreRecords)
                    {
                        query.PageInfo.PageNumber++;
                        query.PageInfo.PagingCookie = results.PagingCookie;
                        results = otherOrg.RetrieveMultiple(query);
                        MoveChildRecords(metadataCache, otherOrg == systemOrg, results, relationship, new EntityReference(targetName, targetId), output);
                    }
                }
                foreach (var relationship in metadataCache.GetEntityMetadata(targetName).ManyToManyRelationships)
                {
                    // Picks the intersect columns for this side. When the table is Entity1,
                    // thisAttribute is Entity1IntersectAttribute, the other table is Entity2 and
                    // the role is Referencing; when it is Entity2, everything swaps and the role
                    // is Referenced.
                    var thisAttribute = targetName == relationship.Entity1LogicalName
                        ? relationship.Entity1IntersectAttribute
                        : relationship.Entity2IntersectAttribute;
                    var otherAttribute = targetName == relationship.Entity1LogicalName
                        ? relationship.Entity2IntersectAttribute
                        : relationship.Entity1IntersectAttribute;
                    var otherEntityName = targetName == relationship.Entity1LogicalName
                        ? relationship.Entity2LogicalName
                        : relationship.Entity1LogicalName;
                    var otherOrg = GetPrivilegedOrg(org, systemOrg, otherEntityName, privileges);


                    ProcessN2NRelationship(
                        otherOrg,
                        metadataCache,
                        otherOrg == systemOrg,
                        targetName, 
                        targetId, 
                        subordinateId, 
                        relationship, 
                        thisAttribute, 
                        otherEntityName, 
                        otherAttribute,
                        thisAttribute == relationship.Entity1IntersectAttribute ? EntityRole.Referencing : EntityRole.Referenced,
                        output);
                    //if it's a relationship to itself it needs the other entities updated too
                    if (targetName == relationship.Entity1LogicalName &&
                        targetName == relationship.Entity2LogicalName)
                    {
                        // A table related to itself appears in both intersect columns. The first
                        // pass used the Entity1 column, so this pass swaps the columns and uses
                        // the Referenced role to also move links where the subordinate sits in the
                        // second column.
                        thisAttribute = relationship.Entity2IntersectAttribute;
                        otherAttribute = relationship.Entity1IntersectAttribute;
                        ProcessN2NRelationship(
                            otherOrg,
                            metadataCache,
                            otherOrg == systemOrg,
                            targetName,
                            targetId,
                            subordinateId,
                            relationship,
                            thisAttribute,
                            otherEntityName,
                            otherAttribute,
                            EntityRole.Referenced,
                            output);
                    }
                }

                // Process all ptyListType attributes on target Entity metadata.
                // These attibutes are supposed to link their own child entities
                // but seems like there are some attributes that link to child entities
                // that does not link to their master (such as Case.CustomerId and Case.Customers)
                // and because of that, resumption of work notes fails to copy some activityparty
                // attributes to target
                var attributes = metadataCache.GetEntityMetadata(targetName).Attributes
                    .Where(a =>
                        a.AttributeTypeName.Value ==
                        AttributeTypeDisplayName.PartyListType)
                    .ToList();
                // Only tables with party-list attributes get this step; the master's and
                // subordinate's party lists are read through the user service.
                if (attributes.Count > 0)
                {
                    var target = org.Retrieve(targetName, targetId,
                        new ColumnSet(attributes.Select(a => a.LogicalName).ToArray()));
                    var source = org.Retrieve(targetName, subordinateId,
                        new ColumnSet(attributes.Select(a => a.LogicalName).ToArray()));

                    foreach (var attribute in attributes)
                    {
                        var targetPartyList = target.GetAttributeValue<EntityCollection>(attribute.LogicalName);
                        var sourcePartyList = source.GetAttributeValue<EntityCollection>(attribute.LogicalName);
                        // A source party is added to the master's list only if no master party has
                        // an equal partyid reference. The whole augmented list then becomes that
                        // attribute's value in the master's update.
                        foreach (var sourceParty in sourcePartyList.Entities)
                        {
                            var sourcePartyReference = sourceParty.GetAttributeValue<EntityReference>("partyid");

                            var partyExists = targetPartyList.Entities
                                .Select(masterParty => masterParty.GetAttributeValue<EntityReference>("partyid"))
                                .Contains(sourcePartyReference);

                            if (!partyExists)
                            {
                                targetPartyList.Entities.Add(new Entity("activityparty")
                                {
                                    ["partyid"] = sourcePartyReference
                                });
                                updatedEntity[attribute.LogicalName] = targetPartyList;
                            }
                        }
                    }
                }

                // The master's update, with field changes and merged party lists, is queued before
                // the subordinate is deactivated.
                if (updatedEntity.Attributes.Count > 0)
                {
                    var updateRequest = new UpdateRequest
                    {
                        Target = updatedEntity
                    };
                    output.AddRequest(updateRequest, false);
                }

                // The subordinate gets the custom master lookup when its table has one, so it
                // records which record it was folded into.
                var sourceEntity = new Entity(targetName, subordinateId);
                if (metadataCache.GetEntityMetadata(targetName).GetAttribute("vellavia_masterid") != null)
                {
                    sourceEntity["vellavia_masterid"] = new EntityReference(targetName, targetId);
                }

                // Tables with both state and status, other than opportunity, are deactivated with
                // the merged state and status computed in PerformMerge. Opportunities keep their
                // state here and are closed as lost below.
                if (targetName != "opportunity" && 
                    metadataCache.GetEntityMetadata(targetName).GetAttribute("statecode") != null &&
                    metadataCache.GetEntityMetadata(targetName).GetAttribute("statuscode") != null)
                {
                    sourceEntity["statecode"] = new OptionSetValue(state);
                    sourceEntity["statuscode"] = new OptionSetValue(status);
                }

                output.AddRequest(new UpdateRequest
                {
                    Target = sourceEntity
                }, false);
                if (targetName == "opportunity")
                {
                    // The subordinate opportunity is closed as lost with the merged status and a
                    // fixed subject on the close activity.
                    output.AddRequest(new LoseOpportunityRequest
                    {
                        OpportunityClose = new Entity("opportunityclose")
                        {
                            ["opportunityid"] = new EntityReference("opportunity", subordinateId),
                            ["subject"] = "Merged the opportunity"
                        },
                        Status = new OptionSetValue(status)
                    }, false);
                }
            }
        }

        /// <summary>
        /// Chooses which service handles rows of another table: the user service only when every
        /// read, write and append privilege found for the table is held at Global depth, otherwise
        /// the system service. Names are built by concatenation, e.g. "prvRead" + "contact". If no
        /// privilege matches, All over an empty array is true and the user service is returned.
        /// </summary>
        private IOrganizationService GetPrivilegedOrg(IOrganizationService org, IOrganizationService systemOrg, string otherEntityName, RolePrivilege[] rolePrivileges)
        {
            var privilege = new QueryExpression("privilege");
            privilege.Criteria.FilterOperator = LogicalOperator.Or;
            privilege.Criteria.AddCondition("name", ConditionOperator.Equal, "prvRead" + otherEntityName);
            privilege.Criteria.AddCondition("name", ConditionOperator.Equal, "prvWrite" + otherEntityName);
            privilege.Criteria.AddCondition("name", ConditionOperator.Equal, "prvAppend" + otherEntityName);
            var privileges = org.RetrieveMultiple(privilege).Entities.Select(prv => prv.Id).ToArray();
            return privileges.All(prv => 
                rolePrivileges.Any(rp =>
                    rp.PrivilegeId == prv && 
                    rp.Depth == PrivilegeDepth.Global))
                ? org
                : systemOrg;
        }

        /// <summary>
        /// Queues an update that sets one record's duplicate-detected id to null. The flag is
        /// false, as for every request here outside the relationship and child moves.
        /// </summary>
        private void BlankDuplicateDetectedId(string logicalName, Guid id, QueueMultiRecordMergeDetails output)
        {
            var request = new UpdateRequest
            {
                Target = new Entity(logicalName)
                {
                    Id = id,
                    [vellavia_duplicatedetectedid] = null
                }
            };
            output.AddRequest(request, false);
        }

        /// <summary>
        /// Finds the intersect rows that link the subordinate through thisAttribute, reading only
        /// the other side's id, and hands each page of 100 to MoveN2NRecords. When the intersect
        /// table has an EntityType column, rows are also filtered to the other table's object type
        /// code, so only links to that table come back.
        /// </summary>
        private void ProcessN2NRelationship(
            IOrganizationService org,
            MetadataCache metadataCache,
            bool system,
            string targetName,
            Guid targetId,
            Guid subordinateId,
            ManyToManyRelationshipMetadata relationship,
            string thisAttribute,
            string otherEntityName,
            string otherAttribute,
            EntityRole? role,
            QueueMultiRecordMergeDetails output)
        {
            var query = new QueryByAttribute(relationship.IntersectEntityName);
            query.AddAttributeValue(thisAttribute, subordinateId);
            if (metadataCache.GetEntityMetadata(relationship.IntersectEntityName).Attributes
                .Any(attr => attr.LogicalName.Equals("EntityType", StringComparison.OrdinalIgnoreCase)))
            {
                query.AddAttributeValue("entitytype", metadataCache.GetEntityMetadata(otherEntityName).ObjectTypeCode);
            }
            query.ColumnSet = new ColumnSet(otherAttribute);

            query.PageInfo = new PagingInfo
            {
                PageNumber = 1,
                Count = 100,
                ReturnTotalRecordCount = false
            };
            var results = org.RetrieveMultiple(query);
            MoveN2NRecords(results, relationship, otherEntityName, otherAttribute, targetName, targetId, subordinateId, role, output, system);
            while (results.MoreRecords)
            {
                query.PageInfo.PageNumber++;
                query.PageInfo.PagingCookie = results.PagingCookie;
                results = org.RetrieveMultiple(query);
                MoveN2NRecords(results, relationship, otherEntityName, otherAttribute, targetName, targetId, subordinateId, role, output, system);
            }
        }

        private void MoveN2NRecords(EntityCollection results, ManyToManyRelationshipMetadata relationship, string otherEntityName,
            string otherAttribute, string targetName, Guid targetId, Guid subordinateId, EntityRole? role, QueueMultiRecordMergeDetails output, bool system)
        {
            // Each row becomes a reference to the other table, using the id in otherAttribute. An
            // empty page returns without queuing anything.
            List<EntityReference> entityReferences = results.Entities.Select(e => new EntityReference(otherEntityName, e.GetAttributeValue<Guid>(otherAttribute))).ToList();
            if (entityReferences.Count == 0)
            {
                return;
            }

            // Campaign and campaign-activity memberships go through their own add and remove
            // messages; every other intersect uses Associate and Disassociate.
            if (relationship.IntersectEntityName == "campaignitem")
            {
                MoveN2NRecordsCampaignItem(otherAttribute, targetName, targetId, subordinateId, entityReferences, output, system);
            }
            else if (relationship.IntersectEntityName == "campaignactivityitem")
            {
                MoveN2NRecordsCampaignActivityItem(otherAttribute, targetName, targetId, subordinateId, entityReferences, output, system);
            }
            else
            {
                MoveN2NRecordsGeneric(relationship, targetName, targetId, subordinateId, role, entityReferences, output, system);
            }
        }

        /// <summary>
        /// Queues an Associate of all the page's references to the master, then a Disassociate of
        /// the same references from the subordinate. Both use the given role, so a self-referencing
        /// relationship acts on the intended side.
        /// </summary>
        private static void MoveN2NRecordsGeneric(
            ManyToManyRelationshipMetadata relationship,
            string targetName,
            Guid targetId,
            Guid subordinateId,
            EntityRole? role,
            List<EntityReference> entityReferences,
            QueueMultiRecordMergeDetails output,
            bool system)
        {
            var relate = new AssociateRequest()
            {
                Target = new EntityReference(targetName, targetId),
                Relationship = new Relationship(relationship.SchemaName)
                {
                    PrimaryEntityRole = role
                },
                RelatedEntities = new EntityReferenceCollection(entityReferences)
            };
            output.AddRequest(relate, system);
            var unrelate = new DisassociateRequest()
            {
                Target = new EntityReference(targetName, subordinateId),
                Relationship = new Relationship(relationship.SchemaName)
                {
                    PrimaryEntityRole = role
                },
                RelatedEntities = new EntityReferenceCollection(entityReferences)
            };
            output.AddRequest(unrelate, system);
        }

        /// <summary>
        /// Moves campaign memberships with add and remove messages. When otherAttribute is
        /// entityid, the merged table is the campaign side: each item is added to the master
        /// campaign and removed from the subordinate. Otherwise the merged table is the member: the
        /// master is added to each campaign, with its table as EntityName, and the subordinate is
        /// removed.
        /// </summary>
        private static void MoveN2NRecordsCampaignItem(
            string otherAttribute,
            string targetName,
            Guid targetId,
            Guid subordinateId,
            List<EntityReference> entityReferences,
            QueueMultiRecordMergeDetails output,
            bool system)
        {
            var target = new EntityReference(targetName, targetId);
            var source = new EntityReference(targetName, subordinateId);
            foreach (var otherReference in entityReferences)
            {
                // When merging members, otherAttribute is the campaign column, so thisSource and
                // thisTarget are the campaign, theirSource is the master and theirTarget is the
                // subordinate.
                var thisTarget = otherAttribute == "entityid" ? source : otherReference;
                var thisSource = otherAttribute == "entityid" ? target : otherReference;
                var theirTarget = otherAttribute == "entityid" ? otherReference : source;
                var theirSource = otherAttribute == "entityid" ? otherReference : target;
                output.AddRequest(new AddItemCampaignRequest
                {
                    CampaignId = thisSource.Id,
                    EntityId = theirSource.Id,
                    EntityName = theirTarget.LogicalName
                }, system);
                output.AddRequest(new RemoveItemCampaignRequest()
                {
                    CampaignId = thisTarget.Id,
                    EntityId = theirTarget.Id
                }, system);
            }
        }

        /// <summary>
        /// Same swap as the campaign item case, keyed on itemid and using the campaign activity
        /// messages. Links move from subordinate to master one reference at a time, add before
        /// remove.
        /// </summary>
        private static void MoveN2NRecordsCampaignActivityItem(
            string otherAttribute,
            string targetName,
            Guid targetId,
            Guid subordinateId,
            List<EntityReference> entityReferences,
            QueueMultiRecordMergeDetails output,
            bool system)
        {
            var target = new EntityReference(targetName, targetId);
            var source = new EntityReference(targetName, subordinateId);
            foreach (var otherReference in entityReferences)
            {
                var thisTarget = otherAttribute == "itemid" ? source : otherReference;
                var thisSource = otherAttribute == "itemid" ? target : otherReference;
                var theirTarget = otherAttribute == "itemid" ? otherReference : source;
                var theirSource = otherAttribute == "itemid" ? otherReference : target;
                output.AddRequest(new AddItemCampaignActivityRequest
                {
                    CampaignActivityId = thisSource.Id,
                    ItemId = theirSource.Id,
                    EntityName = theirTarget.LogicalName
                }, system);
                output.AddRequest(new RemoveItemCampaignActivityRequest()
                {
                    CampaignActivityId = thisTarget.Id,
                    ItemId = theirTarget.Id
                }, system);
            }
        }

        /// <summary>
        /// Turns a field-name-to-value dictionary, often holding JSON tokens, into an Entity for
        /// the target, converting each value to the type its metadata calls for. Unknown names
        /// throw; non-updatable, derived and party-list attributes are skipped; lookup names are
        /// cleared. When the target has an id, fields equal to the stored values are removed, as
        /// are nulls where nothing is stored.
        /// </summary>
        private Entity ParseUpdateContent(
            IOrganizationService org,
            Guid userId,
            EntityMetadata metadata,
            EntityReference target,
            IDictionary<string, object> updateContent)
        {
            var mergeEntity = new Entity(target.LogicalName)
            {
                Id = target.Id
            };
            //timezone of the user for dates

            var timeQuery = new QueryByAttribute("usersettings");
            // The caller's time zone code comes from their user settings row, or is 0 with no row.
            // It is only used for local DateTime values on user-local attributes.
            timeQuery.AddAttributeValue("systemuserid", userId);
            timeQuery.ColumnSet = new ColumnSet("timezonecode");
            var timeEntity = org.RetrieveMultiple(timeQuery).Entities.SingleOrDefault();
            int timeZoneCode = timeEntity != null ? timeEntity.GetAttributeValue<int>("timezonecode") : 0; //localtimezone

            foreach (var entry in updateContent)
            {
                var name = entry.Key;
                var value = entry.Value;

                // A name missing from the metadata throws here, so callers must pass real
                // attribute names only, with dotted keys removed first.
                var attribute = metadata.Attributes.SingleOrDefault(a => a.LogicalName == name);
                if (attribute == null)
                {
                    throw new ApplicationException("Cannot find attribute " + name + " in " + metadata.LogicalName);
                }
                // Attributes not valid for update, or derived from another attribute through
                // AttributeOf, are skipped silently.
                if (attribute.IsValidForUpdate == false || !string.IsNullOrEmpty(attribute.AttributeOf))
                {
                    continue; //not updateable
                }
                // Party lists are skipped here; MergeSubordinate merges them separately.
                if (attribute.AttributeTypeName.Value == AttributeTypeDisplayName.PartyListType)
                {
                    continue; //not  updateable with a value
                }
                try
                {
                    var attrType = attribute.GetAttributeType();


                    //have to do some special conversions for Entity References (usually converted to guid)

                    var jValue = value as JObject;
                    var jArray = value as JArray;
                    if (jValue != null)
                    {
                        // A JSON object for a lookup is read from its LogicalName and Id
                        // properties; other objects are deserialised straight to the attribute
                        // type.
                        if (attrType == typeof(EntityReference)) //convert to entity reference
                        {
                            value = new EntityReference((string)jValue["LogicalName"],
                                new Guid((string)jValue["Id"]));
                        }
                        else
                        {
                            value = jValue.ToObject(attrType);
                        }
                    }
                    else if (jArray != null)
                    {
                        // Multi-select choices are joined from each element's Value property, e.g.
                        // [{"Value":"1"},{"Value":"3"}] becomes "1,3"; an empty array becomes
                        // null.
                        if (attribute.AttributeTypeName == "MultiSelectPicklistType")
                        {
                            value = "";
                            foreach (var v in jArray)
                            {
                                if (string.IsNullOrEmpty((string)value))
                                {
                                    value = (string)v["Value"];
                                }
                                else
                                {
                                    value = value + "," + (string)v["Value"];
                                }
                            }
                            if ((string)value == "")
                            {
                                value = null;
                            }
                        }
                        else
                        {
                            value = jArray.ToObject(attrType);
                        }
                    }
                    else if (value != null && !(attrType.IsAssignableFrom(value.GetType())))
                    {
                        // A plain value of the wrong type is converted. Strings become Guids
                        // through the Guid constructor; anything else goes through
                        // Convert.ChangeType, which throws for non-convertible types, and that is
                        // caught below.
                        if (value is string && attrType == typeof(Guid))
                        {
                            value = new Guid((string)value);
                        }
                        else
                        {
                            value = Convert.ChangeType(value, attrType);
                        }
                    }
                    // Only local DateTime values on user-local attributes are converted, through
                    // UtcTimeFromLocalTimeRequest with the caller's time zone code. UTC or
                    // unspecified values, and other behaviours, are kept as given.
                    if (value is DateTime && ((DateTime)value).Kind == DateTimeKind.Local) //convert to UTC/user settings appropiate
                    {
                        DateTimeAttributeMetadata dm = (DateTimeAttributeMetadata)attribute;
                        if (dm.DateTimeBehavior.Value == DateTimeBehavior.UserLocal)
                        {
                            var dtResponse = (UtcTimeFromLocalTimeResponse)org.Execute(
                                new UtcTimeFromLocalTimeRequest
                                {
                                    TimeZoneCode = timeZoneCode,
                                    LocalTime = (DateTime)value
                                });
                            value = dtResponse.UtcTime;
                        }
                    }


                    mergeEntity[name] = value;
                }
                catch (Exception ex)
                {
                    // Conversion failures are rethrown with the value's type, the value and the
                    // attribute name, keeping the original as the inner exception.
                    throw new ApplicationException(string.Format("Error parsing data {0} {1} for attribute {2}", value.GetType(), value, name), ex);
                }
            }

            (from store in mergeEntity.Attributes.Values.OfType<EntityReference>()
             select store).ForEach(value => value.Name = null);
            //get the non-changed things
            if (mergeEntity.Id != Guid.Empty)
            {
                // Retrieves only the columns being set, through the given service, to compare
                // against what is stored.
                var current = org.Retrieve(mergeEntity.LogicalName, mergeEntity.Id, new ColumnSet(mergeEntity.Attributes.Select(a => a.Key).ToArray()));

                foreach (var attr in current.Attributes)
                {

                    object value;
                    if (!mergeEntity.Attributes.TryGetValue(attr.Key, out value))
                    {
                        continue;
                    }
                    var currentValue = attr.Value;
                    // Equal pairs are dropped using the stored value's Equals. For example, a new
                    // lastname "Smith" over a stored "Smith" is removed, while "Smyth" stays.
                    var same = (currentValue == null && value == null)
                               || (currentValue != null && value != null && currentValue.Equals(value));
                    if (same)
                    {
                        //remove the attribute because it's the same
                        mergeEntity.Attributes.Remove(attr.Key);
                    }
                }

                // Retrieve leaves out empty columns, so a null new value for a column that was not
                // returned means no change and is removed too. Clearing an already empty phone
                // number, for example, sends nothing.
                var nullFields = mergeEntity.Attributes.Where(a => a.Value == null && !current.Contains(a.Key)).Select(a => a.Key).ToList();
                foreach (var field in nullFields)
                {
                    mergeEntity.Attributes.Remove(field);
                }
            }
            return mergeEntity;
        }


        /// <summary>
        /// Re-points each child row's lookup at the master. Completed or canceled activities are
        /// first reopened, and their update carries the retrieved state and status so they return
        /// to it after the move. Both requests use the system flag chosen by the caller.
        /// </summary>
        private void MoveChildRecords(MetadataCache metadataCache, bool system, EntityCollection results, OneToManyRelationshipMetadata relationship, EntityReference target, QueueMultiRecordMergeDetails output)
        {
            if (results.Entities.Count == 0) return; //nothing to do

            var isActivity = metadataCache.GetEntityMetadata(relationship.ReferencingEntity).IsActivity == true;
            foreach (var e in results.Entities)
            {
                var updateEntity = new Entity(e.LogicalName)
                {
                    Id = e.Id,
                    [relationship.ReferencingAttribute] = target
                };

                // Uses the statecode that MergeSubordinate retrieved; it fetches state and status
                // for every child table that has a statecode.
                if (isActivity && e.GetAttributeValue<OptionSetValue>("statecode").Value.In((int)CompletedActivitiesState.Completed, (int)CompletedActivitiesState.Canceled))
                {
                    //completed/canceled appointments and activities can't be updated so must be re-opened first
                    var reopenEntity = new Entity(e.LogicalName)
                    {
                        Id = e.Id,
                        ["statecode"] = new OptionSetValue((int)CompletedActivitiesState.Open),
                        ["statuscode"] = new OptionSetValue(-1)
                    };
                    output.AddRequest(new UpdateRequest
                    {
                        Target = reopenEntity
                    }, system);
                    //and then include the original state/status in the update
                    updateEntity["statecode"] = e["statecode"];
                    updateEntity["statuscode"] = e["statuscode"];
                }

                var request = new UpdateRequest
                {
                    Target = updateEntity
                };
                output.AddRequest(request, system);
            }
        }
    }
}
