/*
 * One Web API call as HTTP method, URL and named parameters, written to JSON by Reformat.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
    internal class WebApiRequest
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
    }
}
