/*
 * Top-level merge payload that combines metadata, section structure, records and a best-guess
 * master; EntityDetails is JsonIgnore, so the raw Entity objects stay out of JSON.
 */
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class MultiRecordMergeDetails
    {
        public MetadataInformation MetaData { get; set; }

        public List<StructureInformation> Structure { get; set; }

        public List<MergingRecord> Records { get; set; }

        public MergeRuleMaster BestGuessMaster { get; set; }

        public string AlertMessage { get; set; }

        [JsonIgnore]
        public List<Entity> EntityDetails { get; set; }
    }
}
