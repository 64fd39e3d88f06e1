/*
 * Describes one attribute for JSON output: its names, read and update permissions, required level,
 * and type-specific limits or option values. The type-specific members are nullable or reference
 * types, so the ones that do not apply can stay null.
 */
using System;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk.Metadata.Query;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class FieldInformation
    {
        /// <summary>
        /// Raw SDK metadata held in memory only; JsonIgnore keeps it out of the serialized form.
        /// </summary>
        [JsonIgnore]
        public AttributeMetadata Metadata { get; set; }

        public string Type { get; set; }

        public string LogicalName { get; set; }

        public string DisplayName { get; set; }

        public bool IsValidForRead { get; set; }

        public bool IsSecuredForRead { get; set; }

        public bool IsValidForUpdate { get; set; }

        public string OptionSetName { get; set; }

        public List<OptionSetMergeMetadata> OptionSetValues { get; set; }

        public string[] LookupEntityOptions { get; set; }

        /// <summary>
        /// StringEnumConverter writes enum names instead of numbers, both here and for Required.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DateTimeFormat? DateTimeFormat { get; set; }

        public bool? TimeZoneIndependent { get; set; }

        public int? MaxLength { get; set; }

        public double? MinValueDouble { get; set; }

        public double? MaxValueDouble { get; set; }

        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public int? Precision { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public AttributeRequiredLevel Required { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
