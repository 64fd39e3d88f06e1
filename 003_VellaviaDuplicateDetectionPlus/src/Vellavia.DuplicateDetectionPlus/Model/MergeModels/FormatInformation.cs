/*
 * Date format strings and currency symbols keyed by Guid, for JSON output; TimeZoneCode is
 * JsonIgnore, so it is never serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class FormatInformation
    {
        public string DateOnly { get; set; }

        public string DateAndTime{ get; set; }

        [JsonIgnore]
        public int TimeZoneCode { get; set; }

        public IDictionary<Guid, string> CurrencySymbols { get; set; }
    }
}
