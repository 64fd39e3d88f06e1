/*
 * JSON payload of changed field values for one record, serialized as "id" and "fields"; Values
 * starts as an empty dictionary, not null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class DirtyFields
    {
        public DirtyFields()
        {
            Values = new Dictionary<string, object>();
        }

        [JsonProperty("id")]
        public Guid? RecordId { get; set; }

        [JsonProperty("fields")]
        public IDictionary<string, object> Values { get; set; }
    }
}
