/*
 * Runs a duplicate search for a target entity type from field values typed on another form, and
 * returns the grouped matches as JSON. Execute maps each incoming dirty field through the supplied
 * field mappings into search data for the target type, then calls the
 * vellavia_CheckForDuplicateRecords action. The matches come back as DuplicateGroups. Execute
 * merges these groups by entity logical name, adds each group's display name, icon and type code
 * from metadata, and writes a DuplicateResults object to the JsonResponse output. RelatedField
 * parses mapping targets that point at an attribute of a related record.
 */
using Vellavia.DuplicateDetectionPlus.Models.SearchModels;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Vellavia.DuplicateDetectionPlus
{
    public class PerformGlobalSearchAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory organizationServiceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // The service runs as the calling user, so the search and metadata reads are limited
            // by that user's privileges.
            IOrganizationService service = organizationServiceFactory.CreateOrganizationService(context.UserId);

            var metadataCache = new MetadataCache(service);

            string json = context.InputParameters["DirtyFields"] as string;
            Dictionary<string, object> dirtyFields = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

            json = context.InputParameters["FieldMappings"] as string;
            GlobalSearchMapping[] mappings = JsonConvert.DeserializeObject<GlobalSearchMapping[]>(json);

            string lookupName = context.InputParameters["LogicalName"] as string;

            // With no target entity name, the method returns early and sets no JsonResponse
            // output.
            if (string.IsNullOrEmpty(lookupName)) { return; }

            Dictionary<string, object> searchData = new Dictionary<string, object>();

            foreach (var dirtyField in dirtyFields)
            {
                // SingleOrDefault throws if two mappings share a Name, so mapping names must be
                // unique.
                GlobalSearchMapping found = mappings.SingleOrDefault(f => f.Name == dirtyField.Key);

                if (found == null) { continue; }

                if (!found.MapsTo.ContainsKey(lookupName)) { continue; }

                foreach (string mapping in found.MapsTo[lookupName])
                {
                    if (RelatedField.TryParse(mapping, out var field))
                    {
                        Entity relatedRecord = new Entity(field.RelatedType);
                        // Several mappings may use the same lookup field; they fill one shared
                        // Entity as long as they name the same related type. A different related
                        // type replaces the earlier entity.
                        if (searchData.ContainsKey(field.LookupField) && 
                            searchData[field.LookupField] is Entity existingRecord)
                        {
                            if (existingRecord.LogicalName == field.RelatedType)
                            { 
                                relatedRecord = (Entity)searchData[field.LookupField];
                            }
                        }

                        // For example, the target "parentcustomerid:account.name" sets the name
                        // attribute of an account Entity stored under the parentcustomerid key.
                        relatedRecord[field.RelatedAttribute] = dirtyField.Value;
                        searchData[field.LookupField] = relatedRecord;

                    }
                    else
                    {
                        // A plain target copies the value as is; if a later dirty field maps to
                        // the same target, its value overwrites this one.
                        searchData[mapping] = dirtyField.Value;
                    }
                }

            }

            // BaseEntityId is empty because no saved record exists yet, and GlobalSearch together
            // with IncludeDuplicates asks the action for every matching group.
            OrganizationRequest request = new OrganizationRequest("vellavia_CheckForDuplicateRecords")
            {
                ["BaseEntityName"] = lookupName,
                ["BaseEntityId"] = "",
                ["DirtyFields"] = JsonConvert.SerializeObject(searchData),
                ["IncludeDuplicates"] = true,
                ["GlobalSearch"] = true
            };

            OrganizationResponse response = service.Execute(request);

            List<DuplicateGroups> recordGroups = new List<DuplicateGroups>();

            // This cast unboxes the response value, so the action must return DuplicateCount as an
            // int.
            if ((int)response["DuplicateCount"] > 0)
            {
                List<DuplicateGroups> duplicateGroups = JsonConvert.DeserializeObject<List<DuplicateGroups>>((string)response["Duplicates"]);
                // Groups with no records are dropped here, so an empty recordGroups means nothing
                // was found.
                recordGroups.AddRange(duplicateGroups.Where(r => r.Duplicates.Count > 0).ToList());
            }

            DuplicateResults results = new DuplicateResults();

            if (!recordGroups.Any())
            {
                results.DuplicateCount = 0;
            }
            else
            {
                foreach (var duplicateGroup in recordGroups)
                {
                    // The action may return more than one group for the same logical name; these
                    // groups are merged into one result entry.
                    DuplicateGroups found = results.Results.SingleOrDefault(m => m.LogicalName == duplicateGroup.LogicalName);
                    var entityMetadata = metadataCache.GetEntityMetadata(duplicateGroup.LogicalName);

                    if (found == null)
                    {
                        // ObjectTypeCode is -1 when the metadata has no type code.
                        found = new DuplicateGroups() { LogicalName = duplicateGroup.LogicalName, DisplayName = entityMetadata.DisplayName.UserLocalizedLabel.Label, IconSmallName = entityMetadata.IconSmallName, ObjectTypeCode = entityMetadata.ObjectTypeCode.HasValue ? entityMetadata.ObjectTypeCode.GetValueOrDefault() : -1 };
                        found.Duplicates = new List<DuplicateRecord>();
                        results.Results.Add(found);
                    }
                    else
                    {
                        // Display details are filled again only when the merged entry has an empty
                        // display name.
                        if (string.IsNullOrEmpty(found.DisplayName))
                        {
                            found.DisplayName = entityMetadata.DisplayName.UserLocalizedLabel.Label;
                            found.IconSmallName = entityMetadata.IconSmallName;
                            found.ObjectTypeCode = entityMetadata.ObjectTypeCode.HasValue ? entityMetadata.ObjectTypeCode.GetValueOrDefault() : -1;
                        }
                    }

                    foreach (var duplicate in duplicateGroup.Duplicates)
                    {
                        // Records are matched by RecordId, and the first copy of each record is
                        // kept.
                        DuplicateRecord record = found.Duplicates.SingleOrDefault(d => d.RecordId == duplicate.RecordId);
                        if (record == null) { found.Duplicates.Add(duplicate); }
                    }
                }

                // The total counts distinct records per entity type after merging, which can be
                // fewer than the action reported.
                results.DuplicateCount = results.Results.Sum(r => r.Duplicates.Count);
            }

            context.OutputParameters["JsonResponse"] = JsonConvert.SerializeObject(results);

        }


    }

    /// <summary>
    /// Serialized into the JsonResponse output: the merged groups plus their total record count.
    /// </summary>
    public class DuplicateResults
    {
        public List<DuplicateGroups> Results { get; set; }
        public int DuplicateCount { get; set; }

        public DuplicateResults()
        {
            Results = new List<DuplicateGroups>();
        }

    }
    
    /// <summary>
    /// One entity type's matches, together with the metadata the caller needs to display them.
    /// </summary>
    public class DuplicateGroups
    {
        public string LogicalName { get; set; }
        public string DisplayName { get; set; }        
        public string IconSmallName { get; set; }
        public int ObjectTypeCode { get; set; }
        public List<DuplicateRecord> Duplicates { get; set; }

        public DuplicateGroups()
        {
            Duplicates = new List<DuplicateRecord>();
        }

        public DuplicateGroups(string logicalName) : this()
        {
            LogicalName = logicalName;
        }
    }

    /// <summary>
    /// A single matching record, identified by RecordId.
    /// </summary>
    public class DuplicateRecord
    {
        public Guid RecordId { get; set; }
        public string DisplayName { get; set; }
        public Guid? OlmMasterId { get; set; }
    }

    /// <summary>
    /// Parses a mapping target of the form lookup:type.attribute into its three parts.
    /// </summary>
    class RelatedField
    {
        private RelatedField(string name)
        {
            // Only the first two dot-separated sections are read, so any text after a second dot
            // is ignored.
            string[] sections = name.Split('.');
            string[] target = sections[0].Split(':');

            LookupField = target[0];
            RelatedType = target[1];
            RelatedAttribute = sections[1];
        }

        public string LookupField { get; }
        public string RelatedType { get; }
        public string RelatedAttribute { get; }

        /// <summary>
        /// Any target that contains a dot is treated as a related field, and the constructor then
        /// splits it; targets without a dot return false.
        /// </summary>
        public static bool TryParse(string name, out RelatedField field)
        {
            if (name.Contains("."))
            {
                field = new RelatedField(name);
                return true;
            }

            field = null;
            return false;
        }
    }
}
