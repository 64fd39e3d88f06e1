using Microsoft.Xrm.Sdk;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.Helpers
{
    public static class OptionSetValueExtensions
    {
        /// <summary>The values of a multi-select option set, sorted and joined by commas: equal for two collections of the same options</summary>
        public static string GetSortedIds(this DataCollection<OptionSetValue> options)
        {
            return string.Join(",", options.Select(o => o.Value).OrderBy(v => v));
        }
    }
}
