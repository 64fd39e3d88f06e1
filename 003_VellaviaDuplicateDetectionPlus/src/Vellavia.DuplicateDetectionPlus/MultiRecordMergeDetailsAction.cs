/*
 * Builds the data for a multi-record merge screen and returns it as JSON. Execute parses the
 * entity type, record ids and optional unsaved form values, then GetMultiRecordMergeDetails takes
 * one of two paths. A "lead|contact" or "lead|account" type converts leads into a target entity,
 * beside existing target records and a ghost record. A plain type merges records of one entity,
 * optionally joined with a related extension entity. Both paths check the licence, gather field
 * metadata under field-level security, lay out form sections, turn records into rows and order
 * candidates by the master selection rule. They then run each field's merge rules, converting
 * money to base currency and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.Models;
using System.Xml;
using Microsoft.Xrm.Sdk.Client;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules;
using Vellavia.Query.Engine;
using Vellavia.Utilities.D365.Metadata;
using Vellavia.DuplicateDetectionPlus.Properties;
using static Vellavia.Utilities.Common.ArrayExtensions;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus
{

    /// <summary>
    /// Handles a request that carries EntityType, RecordIds and optional DirtyFields input
    /// parameters and writes the merge details to the JsonResponse output parameter.
    /// </summary>
    public class MultiRecordMergeDetailsAction : IPlugin
    {
        /// <summary>
        /// Value that CanRead and CanUpdate must equal in the attribute privilege response before a
        /// secured field counts as readable or updatable.
        /// </summary>
        private const int AttributePrivilegeAllowed = 4;

        /// <summary>
        /// Creates two services: org acts for the calling user and is used for record, form and
        /// metadata reads, while systemOrg reads licence, merge configuration and duplicate
        /// exclusion records.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory orgServiceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService org = orgServiceFactory.CreateOrganizationService(context.UserId);
            // A null user id makes the factory create a service that runs as the system user, so
            // configuration reads do not depend on the caller's privileges.
            IOrganizationService systemOrg = orgServiceFactory.CreateOrganizationService(null);

            // One cache is shared by the dirty-value conversion and the lead mapping helpers, so
            // entity metadata is fetched at most once per request through it.
            var metadataCache = new MetadataCache(org);

            string entityTypeInput = (string)context.InputParameters["EntityType"];
            string recordIds = (string)context.InputParameters["RecordIds"];
            var ghostEntityType = string.Empty;
            var ghostRecordId = string.Empty;

            //Handle convert ghost record scenario
            if (entityTypeInput.Contains("|"))
            {
                // "lead|contact" gives entityTypeInput "lead" and ghostEntityType "contact"; a
                // non-empty second part later selects the conversion path instead of the plain
                // merge.
                var entityTypes = entityTypeInput.Split('|');
                entityTypeInput = entityTypes[0];
                ghostEntityType = entityTypes[1];
            }

            //Handle convert ghost record scenario
            if (recordIds.Contains("|"))
            {
                // "id1,id2|id3" gives recordIds "id1,id2" and ghostRecordId "id3". The literal
                // text "undefined" is removed on either side, so a side with no ids becomes empty.
                var recordIdsArray = recordIds.Split('|');
                recordIds = recordIdsArray[0].Replace("undefined", "");
                ghostRecordId = recordIdsArray[1].Replace("undefined", "");
            }

            // TryGetValue leaves dirtyString null when the parameter is absent, and the "as" cast
            // gives null for a non-string value, so a missing input and a wrong type are handled
            // alike.
            object dirtyString;
            context.InputParameters.TryGetValue("DirtyFields", out dirtyString);
            string dirtyJsonString = dirtyString as string;

            try
            {
                // A null or empty JSON string means no unsaved values; later code checks dirty for
                // null before each use.
                var dirty = string.IsNullOrEmpty(dirtyJsonString) ? null : JsonConvert.DeserializeObject<DirtyFields>(dirtyJsonString);
                // Values are converted in place before any merging, so the rest of the flow sees
                // platform types such as Money and EntityReference rather than raw JSON values.
                Serialization.FormToSdkTypes(org, metadataCache, entityTypeInput, dirty?.Values);

                // Primary ids are split on commas; empty entries (for example from "a,") and the
                // all-zero Guid of a new record are dropped and duplicates removed. Secondary ids
                // are only de-duplicated, and become null when none were sent. Text that is not a
                // Guid makes the Guid constructor throw, which the catch below wraps. Layout is
                // always requested and quick merge is off here.
                var response = GetMultiRecordMergeDetails(context, org, systemOrg, metadataCache, entityTypeInput, context.UserId, recordIds
                    .Split(',')
                    .Where(s => s.Length > 0 && s != "00000000-0000-0000-0000-000000000000") // Don't allow the default value through, as this indicates a new record.
                    .Distinct()
                    .Select(id => new Guid(id))
                    .ToArray()
                    , ghostEntityType, ghostRecordId.Length > 0? ghostRecordId.Split(',').Distinct().Select(id => new Guid(id)).ToArray():null,
                    dirty, true, false);
                // The whole MultiRecordMergeDetails graph, including the raw entities in
                // EntityDetails on the plain path, is serialised with default Newtonsoft settings.
                context.OutputParameters["JsonResponse"] = JsonConvert.SerializeObject(response);
            }
            catch (Exception ex)
            {
                // Every exception, including the licence errors raised below, is rethrown with
                // "Merging Failure. " and the exception's full text, stack trace included.
                throw new InvalidPluginExecutionException("Merging Failure. " + ex);
            }
        }

        /// <summary>
        /// Stops the request unless a global configuration record exists, the licence is current
        /// and the user may use merging; the checks run in that order, so a licence error wins over
        /// a merge permission error.
        /// </summary>
        internal static void CheckAuthentication(IPluginExecutionContext context, IOrganizationService org)
        {
            Entity globalConfig = OrganizationServiceHelper.GetGlobalConfig(org);

            if (globalConfig == null)
                throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");

            AuthenticationObject authenticationObject = new Models.AuthenticationObject(context, org, globalConfig);

            if (!authenticationObject.Authorised)
            {
                // A recorded AuthorisedUntil later than DateTime.MinValue means a licence did
                // exist, so the message gives its expiry in the sortable "s" format; with no date
                // the generic not-licensed message is used.
                if (authenticationObject.AuthorisedUntil > DateTime.MinValue)
                {
                    throw new InvalidPluginExecutionException($"Your vellavia duplicare™ license expired on {authenticationObject.AuthorisedUntil:s}");
                }

                throw new InvalidPluginExecutionException("vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.");
            }

            if (!authenticationObject.MergeAuthorised)
            {
                throw new InvalidPluginExecutionException("Your account has not been authorised to use the merge service.");
            }
        }

        /// <summary>
        /// Builds every part of the merge screen: layout, candidate rows, best-guess master with
        /// merged values, and exclusion pairs. A non-empty secondaryEntityTypeInput selects lead
        /// conversion; otherwise entityTypeInput is merged with itself. useLayout controls both the
        /// layout metadata and the local time conversion of date values, and isQuickMerge skips the
        /// exclusion lookups on the plain path only.
        /// </summary>
        public MultiRecordMergeDetails GetMultiRecordMergeDetails(IPluginExecutionContext context, IOrganizationService org, IOrganizationService systemOrg, MetadataCache metadataCache, string entityTypeInput, Guid userIdContext, Guid[] inputIds, string secondaryEntityTypeInput, Guid[] secondaryInputIds, DirtyFields dirty, bool useLayout, bool isQuickMerge)
        {
            // The licence check runs first, against the system service, so an unlicensed call
            // fails before any record or metadata is read.
            CheckAuthentication(context, systemOrg);

            // Must run before any MergingRecord is built, because CreateMergeRecord copies dirty
            // values, including the *_base and exchangerate entries this adds, into the rows.
            HandleDirtyCurrencyFields(org, metadataCache, entityTypeInput, dirty);

            var multiRecordDetails = new MultiRecordMergeDetails();

            if (!string.IsNullOrEmpty(secondaryEntityTypeInput))
            {
                // Lead, contact and account metadata are all read on every conversion, whichever
                // target was chosen.
                var leadMetadata = GetEntityMetaData(org, "lead");
                var contactMetadata = GetEntityMetaData(org, "contact");
                var accountMetadata = GetEntityMetaData(org, "account");

                var accountAttributes = accountMetadata.Attributes.ToDictionary(attr => attr.LogicalName);
                // Any secondary type other than "contact" is treated as account from here on.
                var secondaryMetadata = secondaryEntityTypeInput == "contact" ? contactMetadata : accountMetadata;
                var secondaryAttributes = secondaryMetadata.Attributes.ToDictionary(attr => attr.LogicalName);
                // Field lists are built for contact and account alike; the account list is also
                // needed on a contact conversion, because the contact's parent account fields are
                // shown alongside it.
                var contactFieldInformation = GetFieldsForUse(org, context.InitiatingUserId, contactMetadata, out var contactVisibleFields, out var contactFieldsToRetrieve);
                var accountFieldInformation = GetFieldsForUse(org, context.InitiatingUserId, accountMetadata, out var accountVisibleFields, out var accountFieldsToRetrieve);

                var selectedFieldInformation = secondaryEntityTypeInput == "contact" ? contactFieldInformation : accountFieldInformation;
                var selectedFieldsToRetrieve = secondaryEntityTypeInput == "contact" ? contactFieldsToRetrieve : accountFieldsToRetrieve;
                var selectedVisibleFields = secondaryEntityTypeInput == "contact" ? contactVisibleFields : accountVisibleFields;
                // Merge configuration of the target entity supplies ShowOtherFields and
                // MasterSelectionRule.
                var secondaryEntityTypeDetails = new EntityMergeConfiguration(systemOrg, secondaryEntityTypeInput);

                if (useLayout)
                {
                    // The ghost flag is true only when dirty values exist with no RecordId, which
                    // is the same test that later creates the ghost record.
                    multiRecordDetails.MetaData = new MetadataInformation()
                    {
                        PageTitle = CreatePageTitle(inputIds, leadMetadata, secondaryInputIds, secondaryMetadata, dirty != null ? !dirty.RecordId.HasValue : false),
                        Icons = GetIcons(org, new[] { entityTypeInput, secondaryEntityTypeInput }, selectedVisibleFields),
                        Formats = GetUserFormatInformation(org, userIdContext)
                    };
                    bool showOther = secondaryEntityTypeDetails.ShowOtherFields;
                    multiRecordDetails.Structure = GetFormLayout(org, systemOrg, secondaryEntityTypeInput, userIdContext, secondaryMetadata, selectedVisibleFields, showOther, false, null);
                    if (secondaryEntityTypeInput == "contact")
                    {
                        // Prefixing must come before the account layout call. accountVisibleFields
                        // holds the same FieldInformation objects, so after this the layout's
                        // "account."+name lookups and the "account."-prefixed row keys from
                        // CreateMergeRecord both match these entries.
                        foreach (var fieldInfo in accountFieldInformation)
                        {
                            fieldInfo.LogicalName = "account." + fieldInfo.LogicalName;
                        }

                        var accountStructure = GetFormLayout(org, systemOrg, "account", userIdContext, accountMetadata,
                            accountVisibleFields, false, true, null);
                        // Only the first non-header section of the account form is kept, renamed
                        // and forced read-only; a form without one gives an empty
                        // StructureInformation instead.
                        var accountFormatInfo = accountStructure.FirstOrDefault(a => a.SectionName != "Header") ?? new StructureInformation();
                        accountFormatInfo.SectionName = "Account Information";
                        accountFormatInfo.ReadOnly = true;

                        foreach (var description in accountFormatInfo.Rows)
                        {
                            description.IsReadOnly = true;
                        }

                        // Index 1 places the account section right after the contact's first
                        // section, which is the header whenever the form has one, since
                        // GetFormLayout sorts the header first.
                        multiRecordDetails.Structure.Insert(1, accountFormatInfo);
                    }
                }

                multiRecordDetails.Records = new List<MergingRecord>();

                // Existing target records are only loaded when ids were supplied; with none, every
                // lead becomes a new target record.
                if (secondaryInputIds != null)
                {
                    var secondaryRetrieveQuery = new QueryExpression(secondaryEntityTypeInput)
                    {
                        ColumnSet = new ColumnSet(selectedFieldsToRetrieve)
                    };
                    secondaryRetrieveQuery.Criteria.AddCondition(secondaryMetadata.PrimaryIdAttribute,
                        ConditionOperator.In, secondaryInputIds.Cast<object>().ToArray());
                    var secondaryEntities = org.RetrieveMultiple(secondaryRetrieveQuery).Entities;

                    foreach (var secondaryEntity in secondaryEntities)
                    {
                        var mergeRecord = CreateMergeRecord(org, dirty, useLayout, secondaryEntity, secondaryMetadata, selectedFieldInformation, multiRecordDetails, null);
                        mergeRecord.SubTitle = secondaryMetadata.DisplayName.UserLocalizedLabel.Label;

                        // For a contact whose parent customer is an account, that account is read
                        // and its rows, keyed "account.<field>", are appended; the prefix keeps
                        // them from colliding with the contact's own keys in Rows.Add.
                        if (secondaryEntityTypeInput == "contact" && (secondaryEntity.GetAttributeValue<EntityReference>("parentcustomerid")?.LogicalName == "account"))
                        {
                            var accountEntity = org.Retrieve("account", secondaryEntity.GetAttributeValue<EntityReference>("parentcustomerid").Id, new ColumnSet(accountFieldsToRetrieve));
                            var accountMergingRecord = CreateMergeRecord(org, dirty, useLayout, accountEntity, accountMetadata, accountFieldInformation, multiRecordDetails, "account");

                            foreach (KeyValuePair<string, object> row in accountMergingRecord.Rows)
                            {
                                mergeRecord.Rows.Add(row.Key, row.Value);
                            }
                        }

                        multiRecordDetails.Records.Add(mergeRecord);
                    }
                }

                // Each lead is first mapped into the shape of the target entity, so its rows use
                // the target's field names and can be compared with the existing records.
                foreach (var inputId in inputIds)
                {
                    var leadEntity = MapLeadToEntity(org, metadataCache, inputId, secondaryEntityTypeInput);

                    // The mapped entity is a fresh default instance, so the lead's id and type are
                    // written back afterwards. CannotBeMaster keeps a lead from being chosen as
                    // master or listed as a subordinate.
                    var mergeRecord = CreateMergeRecord(org, dirty, useLayout, leadEntity, secondaryMetadata, selectedFieldInformation, multiRecordDetails, null);
                    mergeRecord.RecordId = inputId;
                    mergeRecord.SubTitle = "Converted from lead";
                    mergeRecord.CannotBeMaster = true;
                    mergeRecord.RecordType = entityTypeInput;

                    // When a contact has no name from its primary name field, a non-empty "name"
                    // row from the mapping is used as the display name instead.
                    if (secondaryEntityTypeInput == "contact" && string.IsNullOrEmpty(mergeRecord.RecordName) && mergeRecord.Rows.ContainsKey("name") && !string.IsNullOrEmpty((string)mergeRecord.Rows["name"]))
                    {
                        mergeRecord.RecordName = (string)mergeRecord.Rows["name"];
                    }

                    multiRecordDetails.Records.Add(mergeRecord);

                    if (secondaryEntityTypeInput == "contact")
                    {
                        // The platform builds the account that this lead would create, using all
                        // mapped fields, so its values can be shown under the "account." prefix
                        // beside the lead's contact values.
                        var accountInitFromRequest = new InitializeFromRequest
                        {
                            EntityMoniker = new EntityReference(entityTypeInput, inputId),
                            TargetEntityName = "account",
                            TargetFieldType = TargetFieldType.All,
                        };
                        var accountInitFromResponse = (InitializeFromResponse)org.Execute(accountInitFromRequest);

                        // Unsaved form values only apply to the lead the form was showing; they
                        // are mapped from lead field names onto the account.
                        if (dirty != null && inputId == dirty.RecordId)
                        {
                            OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", accountInitFromResponse.Entity, dirty.Values);
                        }

                        var accountMergingRecord = CreateMergeRecord(org, dirty, useLayout, accountInitFromResponse.Entity, accountMetadata, accountFieldInformation, multiRecordDetails, "account");

                        foreach (KeyValuePair<string, object> row in accountMergingRecord.Rows)
                        {
                            mergeRecord.Rows.Add(row.Key, row.Value);
                        }
                    }
                }

                MergingRecord ghostRecord = null;
                // Ghost record
                if (dirty != null && dirty.RecordId == null)
                {
                    var leadInitFromResponse = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, secondaryEntityTypeInput);
                    OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", leadInitFromResponse, dirty.Values);
                    ghostRecord = CreateMergeRecord(org, null, useLayout, leadInitFromResponse, secondaryMetadata, selectedFieldInformation, multiRecordDetails, null);
                    ghostRecord.SubTitle = "Ghost record as " + secondaryEntityTypeInput;
                    ghostRecord.RecordType = entityTypeInput;

                    if (secondaryEntityTypeInput == "contact")
                    {
                        var accountInitFromResponse = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, "account");
                        OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", accountInitFromResponse, dirty.Values);
                        // Here dirty is passed, but its null RecordId never equals the entity id,
                        // so the overlay in CreateMergeRecord does not run for this account
                        // either.
                        var accountMergingRecord = CreateMergeRecord(org, dirty, useLayout, accountInitFromResponse, accountMetadata, accountFieldInformation, multiRecordDetails, "account");

                        foreach (KeyValuePair<string, object> row in accountMergingRecord.Rows)
                        {
                            ghostRecord.Rows.Add(row.Key, row.Value);
                        }
                    }
                }

                // Candidates are ordered by the sort expressions parsed from the configured master
                // selection rule, each evaluated against the record's expression environment.
                var sorts = QueriesParser.ParseSorts(secondaryEntityTypeDetails.MasterSelectionRule);

                // Candidates are built and sorted before the ghost is added, so the ghost never
                // takes part in the ordering. Account field details are only passed on a contact
                // conversion with layout; otherwise the account-prefixed rows have no field
                // description.
                var mergeCandidateRecords = multiRecordDetails.Records
                    .Select(m =>
                        new MergeCandidateRecord(
                            m.RecordId,
                            m.Rows,
                            selectedFieldInformation,
                            secondaryAttributes,
                            useLayout && secondaryEntityTypeInput == "contact" ? accountFieldInformation : null,
                            useLayout && secondaryEntityTypeInput == "contact" ? accountAttributes : null,
                            m.CannotBeMaster
                        )
                    )
                    .OrderBy(sorts, r => r.ExpressionEnvironment)
                    .ToList();

                // The ghost is appended last in both lists and flagged CannotBeMaster, so it can
                // give values to merge rules but is never the master or a subordinate.
                if (ghostRecord != null)
                {
                    multiRecordDetails.Records.Add(ghostRecord);
                    mergeCandidateRecords.Add(new MergeCandidateRecord(
                        ghostRecord.RecordId,
                        ghostRecord.Rows,
                        selectedFieldInformation,
                        secondaryAttributes,
                        (useLayout && secondaryEntityTypeInput == "contact") ? accountFieldInformation : null,
                        (useLayout && secondaryEntityTypeInput == "contact") ? accountAttributes : null,
                        true));
                }

                //Handle account trying to convert with missing mandotory fields
                if (secondaryEntityTypeInput == "account" && multiRecordDetails.Records.All(r => r.RecordType != "account" && string.IsNullOrEmpty(r.RecordName)))
                {
                    multiRecordDetails.AlertMessage =
                        "Minimum amount of information to create account missing. An account record will not be created";
                    multiRecordDetails.Records = new List<MergingRecord>();
                    return multiRecordDetails;
                }

                // The master is the first sorted candidate with a real id that may be master; when
                // none qualifies, for example leads only, the first candidate is used even though
                // it is flagged.
                var masterRecord = mergeCandidateRecords.FirstOrDefault(r =>
                    r.RecordId != Guid.Empty && !r.CannotBeMaster) ?? mergeCandidateRecords.First();

                // Every visible target field ends up with a rule; fields with no configured rule
                // get UseMaster.
                List<MergeField> mergeRules = GetMergeRules(systemOrg, metadataCache, secondaryEntityTypeInput,
                    selectedVisibleFields, false);

                // Money rules are redirected to the *_base fields so that amounts in different
                // currencies are compared in one currency.
                UseBaseCurrencyForMerging(secondaryMetadata, mergeRules);

                // Only rules for fields in the target's field list are run, and the result is
                // keyed by field name, so two rules with the same FieldName would make
                // ToDictionary throw.
                var mergedBestGuess = mergeRules
                    .Where(m => selectedFieldInformation.Any(f => f.LogicalName == m.FieldName))
                    .ToDictionary(mergeRule =>
                        mergeRule.FieldName,
                        mergeRule => mergeRule.Merge(mergeCandidateRecords)
                    );


                //Convert the currency amounts to the target currency, as they were converted to base for merging purposes.
                UseTargetCurrencyForOutput(org, mergedBestGuess, masterRecord);

                //This account dedupe config there is no statuscode set default value
                if (mergedBestGuess.ContainsKey("statuscode") && mergedBestGuess["statuscode"] == null)
                {
                    mergedBestGuess.Remove("statuscode");
                }

                // Subordinates are every candidate except the master that may be master, so
                // converted leads and the ghost are never listed as records to merge into it.
                multiRecordDetails.BestGuessMaster = new MergeRuleMaster()
                {
                    RecordId = masterRecord.RecordId,
                    SubordinateIds = mergeCandidateRecords
                        .Where(r => r.RecordId != masterRecord.RecordId && !r.CannotBeMaster)
                        .Select(r => r.RecordId).ToArray(),
                    Rows = mergedBestGuess,
                    LogicalName = secondaryEntityTypeInput
                };

                // For each record, the stored exclusions are fetched by its id. Any other record
                // on the screen whose id appears there is linked in both directions, and the
                // HashSets absorb the second link when both records list each other. This is one
                // query per record.
                foreach (var record in multiRecordDetails.Records)
                {
                    var excludeMerging = DeDupePlusRulesHelper.GetDuplicateExclusions(systemOrg, record.RecordId.ToString());

                    if (!excludeMerging.Any()) continue;

                    var otherRecords = multiRecordDetails.Records.Where(i => i.RecordId != record.RecordId).ToList();

                    foreach (var possibleRecord in otherRecords)
                    {
                        // The comparison ignores case, because stored id strings may differ in
                        // case from Guid.ToString, which writes lower case.
                        var match = excludeMerging.Any(e => e.Equals(possibleRecord.RecordId.ToString(), StringComparison.InvariantCultureIgnoreCase));

                        if (!match) continue;

                        record.ExcludedAgainst.Add(possibleRecord.RecordId);
                        possibleRecord.ExcludedAgainst.Add(record.RecordId);
                    }
                }
            }
            else
            {
                // Plain merge path: all records share entityTypeInput, and an optional extension
                // entity reached through a configured lookup field is shown with them.
                var entityMetadata = GetEntityMetaData(org, entityTypeInput);
                var metaAttributes = entityMetadata.Attributes.ToDictionary(attr => attr.LogicalName);
                var entityTypeDetails = new EntityMergeConfiguration(systemOrg, entityTypeInput);
                var fieldInformation = GetFieldsForUse(org, context.InitiatingUserId, entityMetadata, out var visibleFields, out var fieldsToRetrieve);

                var extensionLookupLogicalName = false;
                string extensionLogicalName = String.Empty;
                string secondaryDisplayName = String.Empty;
                //Extension selected
                if (
                    entityMetadata.Attributes.FirstOrDefault(f => f.LogicalName == entityTypeDetails.ExtensionLookupField) is LookupAttributeMetadata lookupAttributeMetadata)
                {
                    extensionLogicalName = lookupAttributeMetadata.Targets[0];
                    secondaryDisplayName = lookupAttributeMetadata.DisplayName?.UserLocalizedLabel?.Label ?? "";
                }

                // The extension is used only when the configured field exists on the entity as a
                // lookup and names a target.
                if (!string.IsNullOrEmpty(extensionLogicalName) && !string.IsNullOrEmpty(entityTypeDetails.ExtensionLookupField))
                {
                    extensionLookupLogicalName = true;
                }

                EntityMetadata secondaryEntityMetadata = null;
                Dictionary<string, AttributeMetadata> extendedAttributes = null;
                List<FieldInformation> extendedFieldInformation = null;
                List<FieldInformation> extendedVisibleFields = null;
                string[] extendedFieldsToRetrieve = null;
                if (extensionLookupLogicalName)
                {
                    secondaryEntityMetadata = GetEntityMetaData(org, extensionLogicalName);
                    extendedAttributes = secondaryEntityMetadata.Attributes.ToDictionary(attr => attr.LogicalName);
                    extendedFieldInformation = GetFieldsForUse(org, context.InitiatingUserId, secondaryEntityMetadata, out extendedVisibleFields,
                        out extendedFieldsToRetrieve);

                    // Extension field names are prefixed with the extension entity's name. This
                    // matches the keys CreateMergeRecord builds from entity.LogicalName, and,
                    // through the shared objects, extendedVisibleFields and the extension merge
                    // rules too.
                    foreach (var fieldInfo in extendedFieldInformation)
                    {
                        fieldInfo.LogicalName = extensionLogicalName + "." + fieldInfo.LogicalName;
                    }
                }

                if (useLayout)
                {
                    // The count includes the ghost: two ids plus an unsaved new form give "Merging
                    // 3 " followed by the plural display name.
                    multiRecordDetails.MetaData = new MetadataInformation()
                    {
                        PageTitle = $"Merging {inputIds.Length + (dirty != null && dirty.RecordId == null ? 1 : 0)} {entityMetadata.DisplayCollectionName.UserLocalizedLabel.Label}",
                        Icons = GetIcons(org, new[] { entityTypeInput }, visibleFields),
                        Formats = GetUserFormatInformation(org, userIdContext),
                    };
                    bool showOther = entityTypeDetails.ShowOtherFields;
                    // The lookup itself is left out of the main layout, because the extension's
                    // fields appear in their own sections below it.
                    HashSet<string> fieldsToExclude = null;
                    if (extensionLookupLogicalName)
                        fieldsToExclude = new HashSet<string>() { entityTypeDetails.ExtensionLookupField };

                    multiRecordDetails.Structure = GetFormLayout(org, systemOrg, entityTypeInput, userIdContext, entityMetadata, visibleFields, showOther, false, fieldsToExclude);

                    if (extensionLookupLogicalName)
                    {
                        // A separator entry named after the lookup field comes before the
                        // extension's sections, which are built with isExtension set so their
                        // field names carry the prefix.
                        multiRecordDetails.Structure.Add(new StructureInformation()
                        {
                            SectionName = entityTypeDetails.ExtensionLookupField,
                            SectionSeperator = true,
                            SectionSeperatorName = secondaryDisplayName
                        });

                        var entityTypeSecondaryDetails = new EntityMergeConfiguration(systemOrg, extensionLogicalName);
                        bool showOtherSecondary = entityTypeSecondaryDetails.ShowOtherFields;
                        var extensionStructureInformation = GetFormLayout(org, systemOrg, extensionLogicalName,
                            userIdContext,
                            secondaryEntityMetadata,
                            extendedVisibleFields,
                            showOtherSecondary, true, null);
                        multiRecordDetails.Structure.AddRange(extensionStructureInformation);
                    }
                }

                multiRecordDetails.Records = new List<MergingRecord>();

                //Get records
                var retrieveQuery = new QueryExpression(entityTypeInput)
                {
                    ColumnSet = new ColumnSet(fieldsToRetrieve)
                };
                // The records are fetched as the calling user by primary id; RetrieveAll comes
                // from a helper and its paging is not visible here.
                retrieveQuery.Criteria.AddCondition(entityMetadata.PrimaryIdAttribute, ConditionOperator.In, inputIds.Cast<object>().ToArray());
                var recordEntities = org.RetrieveAll(retrieveQuery).ToList();
                // The raw retrieved entities are returned as well as the display rows.
                multiRecordDetails.EntityDetails = recordEntities;


                foreach (var recordEntity in recordEntities)
                {
                    var mergeRecord = CreateMergeRecord(org, dirty, useLayout, recordEntity, entityMetadata, fieldInformation, multiRecordDetails, null);
                    mergeRecord.SubTitle = entityMetadata.DisplayName.UserLocalizedLabel.Label;

                    if (extensionLookupLogicalName)
                    {
                        // Records with an empty extension lookup get no extension rows at all,
                        // rather than empty ones.
                        var extensionReference = recordEntity.GetAttributeValue<EntityReference>(entityTypeDetails.ExtensionLookupField);

                        if (extensionReference != null)
                        {
                            var secondaryEntity = org.Retrieve(extensionLogicalName, extensionReference.Id, new ColumnSet(extendedFieldsToRetrieve));
                            // The lookup field name is passed so that an attribute of the
                            // extension record with that same name is left out of its rows.
                            var secondaryMergeRecord = CreateMergeRecord(org, dirty, useLayout, secondaryEntity, secondaryEntityMetadata, extendedFieldInformation, multiRecordDetails, entityTypeDetails.ExtensionLookupField);

                            foreach (KeyValuePair<string, object> row in secondaryMergeRecord.Rows)
                            {
                                mergeRecord.Rows.Add(row.Key, row.Value);
                            }
                        }

                    }


                    multiRecordDetails.Records.Add(mergeRecord);
                }

                //Ghost record
                MergingRecord ghostRecord = null;
                // Plain-path ghost: dirty values use the entity's own field names, so they are
                // copied straight onto a default instance without lead mapping.
                if (dirty != null && dirty.RecordId == null)
                {
                    var ghostEntity = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, entityTypeInput);

                    foreach (var value in dirty.Values)
                    {
                        ghostEntity[value.Key] = value.Value;
                    }

                    ghostRecord = CreateMergeRecord(org, null, useLayout, ghostEntity, entityMetadata, fieldInformation, multiRecordDetails, null);
                    ghostRecord.SubTitle = "Ghost " + entityTypeInput;
                }

                var sorts = QueriesParser.ParseSorts(entityTypeDetails.MasterSelectionRule);

                // Extension details are passed for every candidate, as null when no extension is
                // used, and no record is barred from being master here.
                var mergeCandidateRecords = multiRecordDetails.Records
                    .Select(m =>
                        new MergeCandidateRecord(
                            m.RecordId,
                            m.Rows,
                            fieldInformation,
                            metaAttributes,
                            extendedFieldInformation,
                            extendedAttributes,
                            false)
                    )
                    .OrderBy(sorts, r => r.ExpressionEnvironment)
                    .ToList();

                // The ghost is added after sorting with no extension details, so it is always the
                // last candidate.
                if (ghostRecord != null)
                {
                    multiRecordDetails.Records.Add(ghostRecord);
                    mergeCandidateRecords.Add(new MergeCandidateRecord(
                        ghostRecord.RecordId,
                        ghostRecord.Rows,
                        fieldInformation,
                        metaAttributes,
                        null,
                        null,
                        false)
                    );
                }

                // The master is the first sorted candidate with a non-empty id; First throws when
                // none exists, and Execute wraps that error.
                var masterRecord = mergeCandidateRecords.First(r => r.RecordId != Guid.Empty);

                // Extension rules are loaded with extension set, which prefixes their field names
                // and field references with the extension entity name.
                List<MergeField> mergeRules = GetMergeRules(systemOrg, metadataCache, entityTypeInput, visibleFields, false);
                if (extensionLookupLogicalName)
                {
                    List<MergeField> mergeExtensionRules = GetMergeRules(systemOrg, metadataCache, extensionLogicalName, extendedVisibleFields, true);
                    mergeRules.AddRange(mergeExtensionRules);
                }

                // Only the main entity's money attributes are mapped to their _base fields here.
                UseBaseCurrencyForMerging(entityMetadata, mergeRules);

                // Only rules whose FieldName appears in the main entity's field list are run, and
                // each becomes a key of the best-guess result.
                var mergedBestGuess = mergeRules
                    .Where(m => fieldInformation.Any(f => f.LogicalName == m.FieldName))
                    .ToDictionary(mergeRule =>
                        mergeRule.FieldName,
                        mergeRule => mergeRule.Merge(mergeCandidateRecords)
                    );

                UseTargetCurrencyForOutput(org, mergedBestGuess, masterRecord);

                // Subordinates are every candidate after the first in sorted order, ghost included
                // when present. The lookup field name is passed on so the caller can tell which
                // values belong to the extension.
                multiRecordDetails.BestGuessMaster = new MergeRuleMaster()
                {
                    RecordId = masterRecord.RecordId,
                    SubordinateIds = mergeCandidateRecords
                        .Skip(1)
                        .Select(r => r.RecordId).ToArray(),
                    Rows = mergedBestGuess,
                    LogicalName = entityTypeInput,
                    ExtensionEntityLookupField = entityTypeDetails.ExtensionLookupField
                };

                // Quick merge skips the per-record exclusion queries, so ExcludedAgainst stays
                // empty.
                if (!isQuickMerge)
                {
                    foreach (var record in multiRecordDetails.Records)
                    {
                        var excludeMerging = DeDupePlusRulesHelper.GetDuplicateExclusions(systemOrg,
                            record.RecordId.ToString());

                        if (!excludeMerging.Any()) continue;

                        var otherRecords = multiRecordDetails.Records.Where(i => i.RecordId != record.RecordId).ToList();

                        foreach (var possibleRecord in otherRecords)
                        {
                            var match = excludeMerging.Any(e => e.Equals(possibleRecord.RecordId.ToString(), StringComparison.InvariantCultureIgnoreCase));

                            if (!match) continue;

                            record.ExcludedAgainst.Add(possibleRecord.RecordId);
                            possibleRecord.ExcludedAgainst.Add(record.RecordId);
                        }
                    }
                }
            }
            return multiRecordDetails;
        }

        /// <summary>
        /// Used to convert amounts to the base org's currency.
        /// This is so the merge rules are consistent good candidates for best guess record / amount changes can
        /// be merged into the result
        /// </summary>
        private void HandleDirtyCurrencyFields(IOrganizationService org, MetadataCache metadataCache, string logicalName, DirtyFields dirty)
        {
            if (dirty == null || !dirty.Values.Any(kvp => kvp.Key == "transactioncurrencyid" || kvp.Value is Money))
            {
                return;//no money fields or currency changes to handle
            }

            //need to check if they have changed currency :-) and also record the new exchange rate so we can split for source records
            EntityReference currency = null;
            decimal exchangeRate = decimal.One;
            bool currencyChanged = false;
            // A changed currency in the form supplies the rate, and the rate is also added to the
            // dirty values so the form can show it. Otherwise the saved record's own currency and
            // rate are read, when there is one.
            if (dirty.Values.ContainsKey("transactioncurrencyid"))
            {
                currency = (EntityReference)dirty.Values["transactioncurrencyid"];
                Entity currencyEntity = org.Retrieve(currency, new ColumnSet("exchangerate"));
                exchangeRate = currencyEntity.GetAttributeValue<decimal>("exchangerate");
                dirty.Values["exchangerate"] = exchangeRate; //Set the transactioncurrency referenced to allow it to be applied to the input view.
                currencyChanged = true;
            }
            else if (dirty.RecordId != null && dirty.RecordId != Guid.Empty)
            {
                Entity entity = org.Retrieve(logicalName, dirty.RecordId.Value, new ColumnSet("transactioncurrencyid", "exchangerate"));
                currency = entity.GetAttributeValue<EntityReference>("transactioncurrencyid");
                exchangeRate = entity.GetAttributeValue<decimal>("exchangerate");
            }


            // With no currency from either source, for example a new form with amounts but no
            // currency, no _base values are added.
            if (currency != null)
            {
                //First we must update all fields that haven't changed; we must check that all fields are given in the base currency, so that they may be merged.
                if (currencyChanged && dirty.RecordId != null && dirty.RecordId != Guid.Empty)
                {
                    var metadata = metadataCache.GetEntityMetadata(logicalName);
                    var allMoneyAttributes = metadata.Attributes
                        .OfType<MoneyAttributeMetadata>()
                        .Where(attr => attr.IsBaseCurrency != true)
                        .Select(attr => attr.LogicalName)
                        .Except(dirty.Values.Keys)
                        .ToArray();
                    var baseCurrencyEntity = org.Retrieve(logicalName, dirty.RecordId.Value, new ColumnSet(allMoneyAttributes));
                    foreach (var attribute in allMoneyAttributes)
                    {
                        Money moneyValue = baseCurrencyEntity.GetAttributeValue<Money>(attribute);
                        if (moneyValue != null)
                            dirty.Values[attribute + "_base"] = new Money(moneyValue.Value / exchangeRate);
                    }
                }

                //after that, convert the new input record values to base
                foreach (var field in dirty.Values.ToArray())
                {
                    Money money;
                    if (!field.Key.EndsWith("_base") && (money = field.Value as Money) != null)
                    {
                        dirty.Values[field.Key + "_base"] = new Money(money.Value / exchangeRate);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unsaved target record from a lead through the configured lead-to-target
        /// attribute mappings. Only mapped source attributes that the lead's metadata knows and
        /// that are valid for create or update are read, plus the primary name.
        /// </summary>
        private static Entity MapLeadToEntity(IOrganizationService org, MetadataCache metadataCache, Guid leadId, string targetLogicalName)
        {
            var mappings = OrganizationServiceHelper.GetMappingDetails(org, metadataCache, "lead", targetLogicalName);

            var entityMetaData = metadataCache.GetEntityMetadata("lead");

            var attributesToRetrieve = mappings.Select(mapping => mapping.GetAttributeValue<string>("sourceattributename"))
                .Select(attrName => entityMetaData.GetAttribute(attrName))
                .Where(attr => attr != null) //Null if the mapping is wrong / out of date for this instance of d365.
                .Where(attr => attr.IsValidForUpdate != false || attr.IsValidForCreate != false);

            //always get creates for the date/user
            var createModAttr = new[] { "createdon", "modifiedon", "createdby", "modifiedby" };

            // Union removes duplicates, so a mapped audit field or primary name is only requested
            // once.
            var leadFields = attributesToRetrieve
                .Select(attr => attr.LogicalName)
                .Union(createModAttr) // Always get created on / modified on for mapping
                .Union(new[] { entityMetaData.PrimaryNameAttribute })
                .ToArray();

            var leadEntity = org.Retrieve("lead", leadId, new ColumnSet(leadFields));

            var resultEntity = OrganizationServiceHelper.CreateDefaultInstance(org, metadataCache, targetLogicalName);

            OrganizationServiceHelper.MapEntity(org, metadataCache, "lead", resultEntity,
                new Dictionary<string, object>(leadEntity.Attributes.ToDictionary(t => t.Key, t => t.Value)), mappings);

            foreach (var attr in createModAttr)
            {
                if (leadEntity.Attributes.TryGetValue(attr, out object value))
                {
                    resultEntity[attr] = value;
                }
            }

            return resultEntity;
        }

        /// <summary>
        /// Example: no existing records, one lead, no ghost gives "Creating a new Contact from 1
        /// Lead". Two contacts, one lead and a ghost give "Merging 2 Contacts with 1 Lead and a
        /// ghost record". A count of 1 uses the singular display name, others the collection name.
        /// </summary>
        private string CreatePageTitle(Guid[] inputIds, EntityMetadata leadMetadata, Guid[] secondaryInputIds, EntityMetadata secondaryMetadata, bool ghost)
        {
            string pageTitle;
            if (secondaryInputIds == null)
            {
                pageTitle = $"Creating a new {secondaryMetadata.DisplayName.UserLocalizedLabel.Label} from ";
            }
            else
            {
                var label = secondaryInputIds.Length == 1 ? secondaryMetadata.DisplayName : secondaryMetadata.DisplayCollectionName;
                pageTitle = $"Merging {secondaryInputIds.Length} {label.UserLocalizedLabel.Label} with ";
            }
            if (inputIds.Length > 0)
            {
                var label = inputIds.Length == 1 ? leadMetadata.DisplayName : leadMetadata.DisplayCollectionName;
                pageTitle += $"{inputIds.Length} {label.UserLocalizedLabel.Label}";
            }
            if (ghost)
            {
                if (inputIds.Length > 0)
                    pageTitle += " and ";
                pageTitle += "a ghost record";
            }
            return pageTitle;
        }
        
        /// <summary>
        /// Returns three views over the same FieldInformation objects. The full list includes base
        /// money fields, visibleFields drops those and the duplicare link fields, and
        /// fieldsToRetrieve keeps readable names. Changing a field in one view, such as prefixing
        /// its name, shows in the others.
        /// </summary>
        public static List<FieldInformation> GetFieldsForUse(IOrganizationService org, Guid userId, EntityMetadata metadata, out List<FieldInformation> visibleFields, out string[] fieldsToRetrieve)
        {
            // Fields without a display name, party lists, the primary key, other unique identifier
            // fields and the names in the MergeIgnoreAttributes resource are removed. The resource
            // is split on both CR and LF, so CRLF line ends only add empty entries.
            List<FieldInformation> retrieveAttributes = metadata.Attributes
                .Select(GetFieldInformation)
                .Where(f => !string.IsNullOrEmpty(f.DisplayName))
                .Where(f => f.Type != AttributeTypeDisplayName.PartyListType)
                .Where(f => f.LogicalName != metadata.PrimaryIdAttribute)
                .Where(f => f.Type != AttributeTypeDisplayName.UniqueidentifierType)
                .Where(f => NotIn(f.LogicalName, Resources.MergeIgnoreAttributes.Split('\r', '\n')))
                .ToList();

            // Must run before fieldsToRetrieve is built, because it may clear IsValidForRead on
            // secured fields the user cannot read.
            ApplyFieldLevelSecurity(org, userId, retrieveAttributes);

            visibleFields = retrieveAttributes
                .Where(f => (f.Type != AttributeTypeDisplayName.MoneyType) ||
                            ((MoneyAttributeMetadata)f.Metadata).IsBaseCurrency == false)//money fields maintain base value
                .Where(f => f.LogicalName != "vellavia_duplicatedetectedid" && f.LogicalName != "vellavia_masterid")// Exclude duplicare info for the base record
                .ToList();

            fieldsToRetrieve = retrieveAttributes
                .Where(m => m.IsValidForRead && !string.IsNullOrEmpty(m.DisplayName))
                .Select(m => m.LogicalName)
                .ToArray();

            return retrieveAttributes;
        }

        /// <summary>
        /// Applies field-level security for userId with one request for all of that user's
        /// attribute privileges. A secured field with no matching privilege entry becomes
        /// unreadable, not updatable and marked secured for read.
        /// </summary>
        private static void ApplyFieldLevelSecurity(IOrganizationService org, Guid userId, List<FieldInformation> fieldInformation)
        {
            var isSecuredFields = fieldInformation.Where(f => f.Metadata.IsSecured == true).ToList();

            if (isSecuredFields.Count == 0)
                return;

            var retrieveUserPrivileges = (RetrievePrincipalAttributePrivilegesResponse)org.Execute(
                new RetrievePrincipalAttributePrivilegesRequest
                {
                    Principal = new EntityReference("systemuser", userId)
                });

            foreach (var field in isSecuredFields)
            {
                var privileges = retrieveUserPrivileges.AttributePrivileges.SingleOrDefault(p => p.AttributeId == field.Metadata.MetadataId);

                field.IsValidForRead = privileges?.CanRead == AttributePrivilegeAllowed;
                field.IsValidForUpdate = privileges?.CanUpdate == AttributePrivilegeAllowed;
                field.IsSecuredForRead = privileges?.CanRead != AttributePrivilegeAllowed;
            }
        }

        /// <summary>
        /// Reads one entity's metadata with only the listed entity and attribute properties, which
        /// are the ones the field builders here use. Index 0 assumes the logical name exists.
        /// </summary>
        private EntityMetadata GetEntityMetaData(IOrganizationService org, string entityTypeInput)
        {
            var entityQueryExpression = new EntityQueryExpression
            {
                Criteria = new MetadataFilterExpression
                {
                    Conditions = {
                    new MetadataConditionExpression("LogicalName", MetadataConditionOperator.Equals, entityTypeInput)
                }
                },
                Properties = new MetadataPropertiesExpression
                {
                    //don't bring all properties                    
                    AllProperties = false,
                    PropertyNames = { "Attributes", "PrimaryIdAttribute", "DisplayCollectionName", "ObjectTypeCode", "PrimaryNameAttribute", "DisplayName" }
                },
                AttributeQuery = new AttributeQueryExpression
                {
                    Properties = new MetadataPropertiesExpression
                    {
                        //don't bring all properties                    
                        AllProperties = false,
                        PropertyNames = { "EntityLogicalName", "LogicalName", "AttributeTypeName", "IsBaseCurrency", "DisplayName", "IsValidForRead", "IsValidForUpdate", "RequiredLevel", "MaxLength", "OptionSet", "Targets", "Format", "DateTimeBehavior", "Precision", "IsSecured", }
                    }
                }
            };

            var response = (RetrieveMetadataChangesResponse)org.Execute(new RetrieveMetadataChangesRequest
            {
                Query = entityQueryExpression
            });
            return response.EntityMetadata[0];
        }

        /// <summary>
        /// Turns an entity into a MergingRecord whose Rows are keyed by logical name, or by
        /// "&lt;entity&gt;.&lt;field&gt;" when a lookup name is given. For display, dates are
        /// shifted to user local time, and the form's unsaved values are laid over the record they
        /// belong to.
        /// </summary>
        private static MergingRecord CreateMergeRecord(IOrganizationService org, DirtyFields dirty, bool useLayout, Entity entity, EntityMetadata metadata, List<FieldInformation> fieldInformation, MultiRecordMergeDetails multiRecordDetails, string extensionLookupLogicalName)
        {
            MergingRecord mergeRecord = new MergingRecord()
            {
                RecordId = entity.Id,
                RecordName = entity.GetAttributeValue<string>(metadata.PrimaryNameAttribute),
                RecordType = entity.LogicalName,
                Rows = new Dictionary<string, object>(),
                ExcludedAgainst = new HashSet<Guid>()
            };

            //Backup required for incident
            if (metadata.PrimaryNameAttribute == "fullname" && string.IsNullOrEmpty(mergeRecord.RecordName))
            {
                mergeRecord.RecordName = entity.GetAttributeValue<string>("firstname") + " " + entity.GetAttributeValue<string>("lastname");
            }

            foreach (var attr in entity.Attributes.Where(a => string.IsNullOrEmpty(extensionLookupLogicalName) || a.Key != extensionLookupLogicalName))
            {
                var fieldName = attr.Key;

                //prefix logical name so we can distinguish between account and lead when we have both values
                if (!string.IsNullOrEmpty(extensionLookupLogicalName))
                {
                    fieldName = entity.LogicalName + "." + attr.Key;
                }
                // The check uses the possibly prefixed name, so it only skips the primary id of
                // unprefixed records.
                if (fieldName == metadata.PrimaryIdAttribute)
                {
                    continue;
                }
                var value = attr.Value;

                // ConvertValueForDisplay needs MetaData.Formats, which is only set when useLayout
                // is true, so both are gated by the same flag.
                if (useLayout)
                {
                    value = ConvertValueForDisplay(org, value, fieldInformation, fieldName, multiRecordDetails);
                }


                mergeRecord.Rows.Add(fieldName, value);
            }

            //Check for creates as a parallel eg ghost edits
            if (dirty?.RecordId == entity.Id) //if the dirty fields were given for a specific record, otherwise they were given to the whole view according to the UI at the time.
                foreach (var fieldInfo in fieldInformation)
                {
                    if (!dirty.Values.TryGetValue(fieldInfo.LogicalName, out object value)) continue;
                    if (useLayout)
                    {
                        value = ConvertValueForDisplay(org, value, fieldInformation, fieldInfo.LogicalName, multiRecordDetails);
                    }
                    mergeRecord.Rows[fieldInfo.LogicalName] = value;
                }

            return mergeRecord;
        }

        /// <summary>
        /// Maps the given entity types, and every entity any visible lookup can point to, to an
        /// icon URL with a single metadata request.
        /// </summary>
        private IDictionary<string, string> GetIcons(IOrganizationService org, string[] entityTypes, List<FieldInformation> visibleFields)
        {
            var selectedLogicalNames =
                visibleFields.Where(f => f.LookupEntityOptions != null)
                    .SelectMany(f => f.LookupEntityOptions)
                    .Union(entityTypes)
                    .ToArray();

            var query = new EntityQueryExpression
            {
                Criteria = new MetadataFilterExpression
                {
                    Conditions = {
                        new MetadataConditionExpression("LogicalName", MetadataConditionOperator.In, selectedLogicalNames)
                    }
                },
                Properties = new MetadataPropertiesExpression
                {
                    //don't bring all properties                    
                    AllProperties = false,
                    PropertyNames = { "LogicalName", "IconSmallName", "ObjectTypeCode" }
                }
            };

            var response = (RetrieveMetadataChangesResponse)org.Execute(new RetrieveMetadataChangesRequest
            {
                Query = query
            });

            return response.EntityMetadata.ToDictionary(e => e.LogicalName, GetIconUrl);
        }

        private string GetIconUrl(EntityMetadata metadata)
        {
            // Codes of 10000 or more use the metadata's IconSmallName; lower codes build a path
            // from the code, so code 2 gives "/_imgs/ico_16_2.gif".
            return metadata.ObjectTypeCode >= 10000 ? metadata.IconSmallName : $"/_imgs/ico_16_{metadata.ObjectTypeCode}.gif";
        }

        /// <summary>
        /// A user with no settings row gets time zone code 0 and null date formats, and DateAndTime
        /// then becomes a single space.
        /// </summary>
        private FormatInformation GetUserFormatInformation(IOrganizationService org, Guid userIdContext)
        {
            QueryByAttribute userSettingsQuery = new QueryByAttribute("usersettings");
            userSettingsQuery.AddAttributeValue("systemuserid", userIdContext);
            userSettingsQuery.ColumnSet = new ColumnSet("dateformatstring", "timeformatstring", "timezonecode");
            Entity userSettings = org.RetrieveMultiple(userSettingsQuery).Entities.SingleOrDefault();
            var tzCode = userSettings?.GetAttributeValue<int>("timezonecode") ?? 0;
            return new FormatInformation
            {
                DateOnly = userSettings?.GetAttributeValue<string>("dateformatstring"),
                DateAndTime = userSettings?.GetAttributeValue<string>("dateformatstring") + " " + userSettings?.GetAttributeValue<string>("timeformatstring"),
                TimeZoneCode = tzCode,
                CurrencySymbols = GetCurrencies(org)
            };
        }

        /// <summary>
        /// Every currency's symbol is keyed by currency id, so the client can label amounts in any
        /// currency.
        /// </summary>
        private static IDictionary<Guid, string> GetCurrencies(IOrganizationService org)
        {
            var query = new QueryExpression("transactioncurrency")
            {
                NoLock = true,
                ColumnSet = new ColumnSet("currencysymbol"),
            };

            return org.RetrieveMultiple(query).Entities.ToDictionary(tc => tc.Id, tc => tc.GetAttributeValue<string>("currencysymbol"));
        }

        /// <summary>
        /// Builds display sections from a form: the header first, then each form section with its
        /// bound fields, and an optional collapsed "Others" section with the visible fields not yet
        /// placed. Only fields in visibleFields appear. Each field is added at most once across all
        /// sections, and a composite name field or address is expanded into its parts.
        /// </summary>
        private List<StructureInformation> GetFormLayout(IOrganizationService org, IOrganizationService systemOrg, string entityTypeInput, Guid userIdContext, EntityMetadata metadata, List<FieldInformation> visibleFields, bool showOtherSection, bool isExtension, HashSet<string> fieldsToExclude)
        {
            var formId = GetFormId(org, systemOrg, userIdContext, entityTypeInput, metadata.ObjectTypeCode.Value);

            var form = org.Retrieve(formId.LogicalName, formId.Id, new ColumnSet("formxml"));
            var formXml = new XmlDocument();
            formXml.LoadXml(form.GetAttributeValue<string>("formxml"));

            var result = new List<StructureInformation>();

            var sections = formXml.SelectNodes("//header | //section").OfType<XmlElement>().ToArray();

            //Make sure header is first
            sections.StableSort((x, y) => x.LocalName == "header" ? -1 : y.LocalName == "header" ? 1 : 0);

            var addedFieldNames = new HashSet<string>();

            // Declared as null first so the lambda can call itself for name parts, address parts
            // and the exchange rate.
            Action<StructureInformation, string, bool> addField = null;
            addField = (structure, attributeName, isreadonly) =>
            {
                string fullAttributeName = attributeName;
                if (isExtension)
                {
                    fullAttributeName = entityTypeInput + "." + attributeName;
                }

                //Don't add fields twice (eg in hidden from header because it is in body)
                if (!addedFieldNames.Add(fullAttributeName))
                    return;

                if (fieldsToExclude != null && fieldsToExclude.Contains(fullAttributeName))
                    return;

                var field = visibleFields.SingleOrDefault(f => f.LogicalName == fullAttributeName);

                //Field not found or valid
                if (field == null)
                    return;

                //two specialcase transformations for full / yomi names and addresses
                if (attributeName == "fullname" && In(entityTypeInput, "contact", "lead", "user"))
                {
                    addField(structure, "firstname", isreadonly);
                    addField(structure, "lastname", isreadonly);
                }
                else if (attributeName == "yomifullname" && In(entityTypeInput, "contact", "lead", "user"))
                {
                    addField(structure, "yomifirstname", isreadonly);
                    addField(structure, "yomilastname", isreadonly);
                }
                else if (In(attributeName, "address1_composite", "address2_composite", "billto_composite", "shipto_composite"))
                {
                    // Removing the last 10 characters strips "_composite", so "billto_composite"
                    // gives "billto_line1" and "billto_city".
                    var address = attributeName.Substring(0, attributeName.Length - 10); //Remove the _composite
                    addField(structure, address + "_line1", isreadonly);
                    addField(structure, address + "_line2", isreadonly);
                    addField(structure, address + "_line3", isreadonly);
                    addField(structure, address + "_city", isreadonly);
                    addField(structure, address + "_stateorprovince", isreadonly);
                    addField(structure, address + "_postalcode", isreadonly);
                    addField(structure, address + "_country", isreadonly);
                }
                else
                {
                    // The shared FieldInformation is changed in place, so a field disabled on the
                    // form stays read-only in every later section and in other lists holding the
                    // same object.
                    if (!field.IsReadOnly && isreadonly)
                    {
                        field.IsReadOnly = true;
                    }

                    structure.Rows.Add(field);

                    //Inject the exchange rate after the currency
                    if (attributeName == "transactioncurrencyid")
                    {
                        // exchangerate follows transactioncurrencyid in the same section when it
                        // is visible and not yet placed.
                        addField(structure, "exchangerate", isreadonly);
                    }
                }
            };

            foreach (var section in sections)
            {
                // The header has no label, so it is named "Header"; other sections take their
                // label description.
                var sectionName = section.LocalName == "header"
                    ? "Header"
                    : section.SelectSingleNode("labels/label/@description").Value;

                var sectionInformation = new StructureInformation
                {
                    SectionName = sectionName,
                    Rows = new List<FieldInformation>()
                };

                var fields = section.SelectNodes("rows/row/cell/control").OfType<XmlElement>().ToArray();

                foreach (var field in fields)
                {
                    var attributeName = (string)null;
                    bool isreadonly = false;
                    // A control counts as read-only only when its disabled attribute is exactly
                    // "true"; controls without a datafieldname are skipped.
                    foreach (var attr in field.Attributes.OfType<XmlAttribute>())
                    {
                        if (attr.Name == "datafieldname")
                            attributeName = attr.Value;
                        if (attr.Name == "disabled" && attr.Value == "true")
                        {
                            isreadonly = true;
                        }
                    }

                    if (!string.IsNullOrEmpty(attributeName))
                    {
                        addField(sectionInformation, attributeName, isreadonly);
                    }
                }

                // A section selector is only offered when a section has more than one field, and
                // empty sections are left out.
                sectionInformation.SectionSelector = sectionInformation.Rows.Count > 1;
                if (sectionInformation.Rows.Count > 0)
                    result.Add(sectionInformation);
            }

            if (showOtherSection)
            {
                var sectionInformation = new StructureInformation
                {
                    SectionName = "Others",
                    Collapsed = true,
                    Rows = new List<FieldInformation>()
                };

                // Fields already placed are ignored by addField, so "Others" holds only the rest,
                // each with its own read-only flag.
                foreach (var field in visibleFields)
                {
                    addField(sectionInformation, field.LogicalName, field.IsReadOnly);
                }

                sectionInformation.SectionSelector = sectionInformation.Rows.Count > 1;
                if (sectionInformation.Rows.Count > 0)
                {
                    sectionInformation.Rows.Sort(AttributeComparison);
                    result.Add(sectionInformation);
                }
            }
            else if (addedFieldNames.Contains("statuscode") && !addedFieldNames.Contains("statecode"))
            {
                var statusCode = visibleFields.Single(f => f.LogicalName == "statuscode");
                var stateCode = visibleFields.Single(f => f.LogicalName == "statecode");

                //Add state code in before the status code, in all sections.
                foreach (var section in result)
                {
                    int index = section.Rows.IndexOf(statusCode);
                    if (index != -1)
                    {
                        section.Rows.Insert(index, stateCode);
                        addedFieldNames.Add("statecode");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Orders the "Others" section. Two fields with one underscore and the same "address..."
        /// prefix follow the order of the address part list, so address1_line1 (index 4) comes
        /// before address1_city (index 7). Other pairs, or parts missing from the list, compare by
        /// display name.
        /// </summary>
        private int AttributeComparison(FieldInformation x, FieldInformation y)
        {
            var addressPartsX = x.LogicalName.Split('_');
            var addressPartsY = y.LogicalName.Split('_');

            if (addressPartsX.Length == 2 && addressPartsY.Length == 2 &&
                addressPartsX[0] == addressPartsY[0] && addressPartsX[0].StartsWith("address"))
            {
                //Compare addresses
                var header = new[]
                {
                    "addresstypecode",
                    "name",
                    "primarycontactname",
                    "postofficebox",
                    "line1",
                    "line2",
                    "line3",
                    "city",
                    "county",
                    "stateorprovince",
                    "postalcode",
                    "country",
                    "latitude",
                    "longitude",
                    "freighttermscode",
                    "shippingmethodcode",
                    "upszone",
                    "telephone1",
                    "telephone2",
                    "telephone3",
                    "fax",
                    "utcoffset"
                };

                var indexX = System.Array.IndexOf(header, addressPartsX[1]);
                var indexY = System.Array.IndexOf(header, addressPartsY[1]);

                if (indexX != -1 && indexY != -1)
                {
                    return indexX.CompareTo(indexY);
                }
            }

            //Fallback
            return x.DisplayName.CompareTo(y.DisplayName);
        }

        /// <summary>
        /// Picks the form to lay out. A form set on an active merge configuration for the entity
        /// wins, read with the system service; the first match is taken. Next is the main form the
        /// user last viewed for this type code, and failing that the user's default main form.
        /// </summary>
        private EntityReference GetFormId(IOrganizationService org, IOrganizationService systemOrg, Guid userId, string entityName, int objectTypeCode)
        {
            QueryExpression query = new QueryExpression("vellavia_entitymergeconfiguration");
            query.ColumnSet = new ColumnSet("vellavia_formlayout");
            query.Criteria.AddCondition("vellavia_name", ConditionOperator.Equal, entityName);
            query.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
            query.Criteria.AddCondition("vellavia_formlayout", ConditionOperator.NotNull);
            var entitiesWithFormLayout = systemOrg.RetrieveMultiple(query);
            if (entitiesWithFormLayout.Entities.Count > 0)
            {

                    return new EntityReference("systemform", new Guid(entitiesWithFormLayout.Entities[0].GetAttributeValue<string>("vellavia_formlayout")));
            }

            QueryByAttribute uiSettingsQuery = new QueryByAttribute("userentityuisettings");
            uiSettingsQuery.AddAttributeValue("ownerid", userId);
            uiSettingsQuery.AddAttributeValue("objecttypecode", objectTypeCode);
            uiSettingsQuery.ColumnSet = new ColumnSet("lastviewedformxml");
            Entity entity = org.RetrieveMultiple(uiSettingsQuery).Entities.FirstOrDefault();
            if (entity == null || !entity.Contains("lastviewedformxml"))
            {
                return GetDefaultFormId(org, userId, entityName);
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(entity.GetAttributeValue<string>("lastviewedformxml"));
            // Only a Form element of Type "Main" inside MRUForm is used; if there is none, the
            // default form is taken.
            XmlNode xmlNode = xmlDocument.SelectSingleNode("/MRUForm/Form[@Type='Main']/@Id");
            if (xmlNode == null)
            {
                return GetDefaultFormId(org, userId, entityName);
            }
            return new EntityReference("systemform", new Guid(xmlNode.Value));
        }

        /// <summary>
        /// Requests the forms of type 2 available to the user for the entity and takes the first,
        /// so at least one form must be returned.
        /// </summary>
        private static EntityReference GetDefaultFormId(IOrganizationService org, Guid userId, string entityName)
        {
            return ((RetrieveFilteredFormsResponse)org.Execute(new RetrieveFilteredFormsRequest
            {
                EntityLogicalName = entityName,
                SystemUserId = userId,
                FormType = new OptionSetValue(2),
            })).SystemForms[0];
        }

        /// <summary>
        /// Only DateTime values of fields whose behaviour is user local are converted, with one
        /// platform request per value using the user's time zone code. Other values pass through
        /// unchanged. Single requires the attribute name to match exactly one field entry.
        /// </summary>
        private static object ConvertValueForDisplay(IOrganizationService org, object value, List<FieldInformation> fieldInformation, string attribute, MultiRecordMergeDetails multiRecordDetails)
        {
            if (value is DateTime)
            {
                var field = fieldInformation.Single(f => f.LogicalName == attribute);
                if (field.TimeZoneIndependent == false)
                {
                    var response = (LocalTimeFromUtcTimeResponse)org.Execute(new LocalTimeFromUtcTimeRequest
                    {
                        TimeZoneCode = multiRecordDetails.MetaData.Formats.TimeZoneCode,
                        UtcTime = (DateTime)value
                    });
                    value = response.LocalTime;
                }
            }

            return value;
        }

        /// <summary>
        /// Loads each configured field's merge rules for one entity. The rule JSON carries type
        /// names and is resolved through MergeRuleBinder. Every visible field with no configured
        /// rule then gets a single UseMaster rule on its own field.
        /// </summary>
        private static List<MergeField> GetMergeRules(IOrganizationService org, MetadataCache metadataCache, string entityTypeInput, List<FieldInformation> visibleFields, bool extension)
        {
            var retrieveAttributeConfiguration = new QueryByAttribute("vellavia_attributemergeconfiguration");
            retrieveAttributeConfiguration.AddAttributeValue("vellavia_entityname", entityTypeInput);
            retrieveAttributeConfiguration.ColumnSet = new ColumnSet("vellavia_name", "vellavia_mergerules");

            var result = org.RetrieveMultiple(retrieveAttributeConfiguration).Entities
                .Select(r => new MergeField
                {
                    FieldName = r.GetAttributeValue<string>("vellavia_name"),
                    Rules = JsonConvert.DeserializeObject<IMergeRuleImplementation[]>(
                        r.GetAttributeValue<string>("vellavia_mergerules"),
                        new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            Binder = new MergeRuleBinder()
                        })
                })
                .ToList();

            //for extension entities
            if (extension)
            {
                //switch all the field names to point to the extension entity
                var knownLookupFields = metadataCache.GetEntityMetadata(entityTypeInput).Attributes
                    .ToDictionary(attr => attr.LogicalName, attr => entityTypeInput + "." + attr.LogicalName);

                foreach (var mergeField in result)
                {
                    mergeField.SwitchFieldNames(knownLookupFields);
                    mergeField.FieldName = entityTypeInput + "." + mergeField.FieldName;
                }
            }

            // For extensions, visibleFields were already prefixed by the caller, so this
            // comparison matches the renamed rules and adds no duplicate defaults.
            foreach (var field in visibleFields.Select(f => f.LogicalName))
            {
                var hasMergeRule = result.Any(r => r.FieldName == field);

                if (hasMergeRule) continue;

                result.Add(new MergeField
                {
                    FieldName = field,

                    Rules = new IMergeRuleImplementation[]
                    {
                        new UseMaster()
                        {
                            SourceField = field
                        }
                    }
                });
            }
            return result;
        }
        /// <summary>
        /// We need to convert the amounts to the base currency, as mixed currency amounts cannot be merged!
        /// </summary>
        private static void UseBaseCurrencyForMerging(EntityMetadata metadata, List<MergeField> mergeRules)
        {
            Dictionary<string, string> currencyFieldsMappings = metadata.Attributes
                .OfType<MoneyAttributeMetadata>()
                .Where(attr => attr.IsBaseCurrency == true)
                .ToDictionary(attr => attr.LogicalName.Substring(0, attr.LogicalName.Length - 5), attr => attr.LogicalName); //This works on the basis that the *_base field is always the normalized, base currency value, for the given entity.

            mergeRules.ForEach(mergeRule => mergeRule.SwitchFieldNames(currencyFieldsMappings));
        }
        /// <summary>
        /// We need to convert the amounts to the target currency (after merging has occurred), as otherwise the amount would be shown in the base currency.
        /// </summary>
        private static void UseTargetCurrencyForOutput(IOrganizationService org, Dictionary<string, object> mergedBestGuess, MergeCandidateRecord masterRecord)
        {
            if (!mergedBestGuess.TryGetValue("transactioncurrencyid", out object currencyId))
                masterRecord.Fields.TryGetValue("transactioncurrencyid", out currencyId); //We need to do this because transaction currency cannot be merged. 
                                                                                           //This allows us to specify a different one, that can be autofilled if it is on both records.
                                                                                           //If it is on neither, then it will be left empty, intentionally.
            if (currencyId != null)
            {
                Entity currencyEntity = org.Retrieve((EntityReference)currencyId, new ColumnSet("exchangerate"));
                decimal exchangeRate = currencyEntity.GetAttributeValue<decimal>("exchangerate");
                mergedBestGuess["exchangerate"] = exchangeRate;

                if (exchangeRate != decimal.One)
                {
                    var moneyAttributes = mergedBestGuess.Values.OfType<Money>();
                    foreach (var money in moneyAttributes)
                    {
                        money.Value *= exchangeRate;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the common metadata into a FieldInformation, then adds type-specific details:
        /// length, options, lookup targets, date behaviour, precision or limits. Any failure is
        /// rethrown as an ApplicationException naming the attribute and including its serialised
        /// metadata, and the original exception is not kept.
        /// </summary>
        private static FieldInformation GetFieldInformation(AttributeMetadata metadataType)
        {
            try
            {
                var retVal = new FieldInformation()
                {
                    Metadata = metadataType,
                    Type = metadataType.AttributeTypeName.Value,
                    LogicalName = metadataType.LogicalName,
                    DisplayName = metadataType.DisplayName?.UserLocalizedLabel?.Label,
                    IsValidForRead = metadataType.IsValidForRead ?? false,
                    IsValidForUpdate = metadataType.IsValidForUpdate ?? false,
                    Required = metadataType.RequiredLevel.Value,
                };

                if (metadataType is StringAttributeMetadata stringMetadata)
                {
                    retVal.MaxLength = stringMetadata.MaxLength;
                }
                else if (metadataType is MemoAttributeMetadata memoMetadata)
                {
                    retVal.MaxLength = memoMetadata.MaxLength;
                }
                else if (metadataType is PicklistAttributeMetadata detail)
                {
                    retVal.OptionSetName = detail.OptionSet.Name;
                    retVal.OptionSetValues = detail.OptionSet.Options.Where(o => o.Value.HasValue)
                        .Select(c => new OptionSetMergeMetadata()
                        {
                            Value = c.Value.Value,
                            Label = c.Label.UserLocalizedLabel?.Label,
                        })
                        .ToList();
                }
                else if (metadataType.AttributeTypeName == AttributeTypeDisplayName.MultiSelectPicklistType &&
                         metadataType is EnumAttributeMetadata multiSelectDetail)
                {
                    retVal.OptionSetName = multiSelectDetail.OptionSet.Name;
                    retVal.OptionSetValues = multiSelectDetail.OptionSet.Options.Where(o => o.Value.HasValue)
                        .Select(c => new OptionSetMergeMetadata()
                        {
                            Value = c.Value.Value,
                            Label = c.Label.UserLocalizedLabel?.Label,
                        })
                        .ToList();
                }
                else if (metadataType is BooleanAttributeMetadata booleanDetail)
                {
                    retVal.OptionSetName = booleanDetail.OptionSet.Name;
                    retVal.OptionSetValues = new List<OptionSetMergeMetadata>()
                                            {
                                                new OptionSetMergeMetadata()
                                                {
                                                    Value = booleanDetail.OptionSet.FalseOption.Value.Value,
                                                    Label = booleanDetail.OptionSet.FalseOption.Label.UserLocalizedLabel?.Label
                                                },
                                                new OptionSetMergeMetadata()
                                                {
                                                    Value = booleanDetail.OptionSet.TrueOption.Value.Value,
                                                    Label = booleanDetail.OptionSet.TrueOption.Label.UserLocalizedLabel?.Label
                                                }
                                            };
                }
                else if (metadataType is LookupAttributeMetadata lookupDetails)
                {
                    retVal.LookupEntityOptions = lookupDetails.Targets;
                }
                else if (metadataType is StateAttributeMetadata stateDetails)
                {
                    retVal.OptionSetValues = stateDetails.OptionSet.Options.Where(o => o.Value.HasValue)
                        .Select(o => new OptionSetMergeMetadata()
                        {
                            Value = o.Value.Value,
                            Label = o.Label.UserLocalizedLabel?.Label
                        })
                        .ToList();
                }
                else if (metadataType is StatusAttributeMetadata statusDetails)
                {
                    // Status options keep their parent state value, which lets the client pair
                    // each status with its state.
                    retVal.OptionSetValues = statusDetails.OptionSet.Options.OfType<StatusOptionMetadata>()
                        .Select(o => new OptionSetMergeMetadata()
                        {
                            Value = o.Value.Value,
                            Label = o.Label.UserLocalizedLabel?.Label,
                            ParentValue = o.State.Value,
                        })
                        .ToList();
                }
                else if (metadataType is DateTimeAttributeMetadata dateTimeDetails)
                {
                    retVal.DateTimeFormat = dateTimeDetails.Format;
                    // Every behaviour other than UserLocal counts as time-zone independent, so
                    // only user-local dates are converted by ConvertValueForDisplay.
                    retVal.TimeZoneIndependent = dateTimeDetails.DateTimeBehavior.Value != DateTimeBehavior.UserLocal;

                }
                else if (metadataType is MoneyAttributeMetadata moneyDetails)
                {
                    retVal.Precision = moneyDetails.Precision;
                    retVal.MinValueDouble = moneyDetails.MinValue;
                    retVal.MaxValueDouble = moneyDetails.MaxValue;
                }
                else if (metadataType is DoubleAttributeMetadata doubleDetails)
                {
                    retVal.Precision = doubleDetails.Precision;
                    retVal.MinValueDouble = doubleDetails.MinValue;
                    retVal.MaxValueDouble = doubleDetails.MaxValue;
                }
                else if (metadataType is DecimalAttributeMetadata decimalDetails)
                {
                    retVal.Precision = decimalDetails.Precision;
                    retVal.MinValue = decimalDetails.MinValue;
                    retVal.MaxValue = decimalDetails.MaxValue;
                }
                else if (metadataType is BigIntAttributeMetadata bigIntDetails)
                {
                    // Integer limits are widened to decimal? so integer and decimal fields share
                    // MinValue and MaxValue, while money and double limits use the separate double
                    // properties.
                    retVal.MinValue = bigIntDetails.MinValue == null ? (decimal?)null : bigIntDetails.MinValue.Value;
                    retVal.MaxValue = bigIntDetails.MaxValue == null ? (decimal?)null : bigIntDetails.MaxValue.Value;
                }
                else if (metadataType is IntegerAttributeMetadata intDetails)
                {
                    retVal.MinValue = intDetails.MinValue == null ? (decimal?)null : intDetails.MinValue.Value;
                    retVal.MaxValue = intDetails.MaxValue == null ? (decimal?)null : intDetails.MaxValue.Value;
                }

                return retVal;
            }
            catch (Exception)
            {
                throw new System.ApplicationException("Error processing attribute " + metadataType.LogicalName + " " + JsonConvert.SerializeObject(metadataType));
            }
        }
    }
}
