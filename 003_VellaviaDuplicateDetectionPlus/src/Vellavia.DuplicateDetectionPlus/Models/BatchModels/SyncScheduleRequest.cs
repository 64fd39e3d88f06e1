/*
 * Two plain data shapes: a response carrying a success flag, error text and remaining credits, and
 * a schedule request whose properties serialise under the camel-case JSON names given by the
 * Newtonsoft attributes.
 */
using Newtonsoft.Json;
using System;

namespace Vellavia.DuplicateDetectionPlus.Models.BatchModels
{
    public class Data8Response
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public float CreditsRemaining { get; set; }
    }
    public class SyncScheduleRequest
    {
        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }
        /// <summary>
        /// Nullable, so a request can be built or read with no next run time at all.
        /// </summary>
        [JsonProperty("nextRunTime")]
        public DateTime? NextRunTime { get; set; }
    }
}
