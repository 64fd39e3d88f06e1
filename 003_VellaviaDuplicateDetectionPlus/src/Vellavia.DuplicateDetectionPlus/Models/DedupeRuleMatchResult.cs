/*
 * Holds the outcome of one dedupe rule match: a text description plus sets of base and matching
 * field names, all started empty by the constructor so a new instance has no null members.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models
{
    public class DedupeRuleMatchResult
    {
        public string MatchText { get; set; }
        /// <summary>
        /// HashSet, so adding the same field name twice keeps a single entry.
        /// </summary>
        public HashSet<string> BaseFields { get; set; }
        public HashSet<string> MatchingFields { get; set; }

        public DedupeRuleMatchResult()
        {
            this.MatchText = string.Empty;
            this.BaseFields = new HashSet<string>();
            this.MatchingFields = new HashSet<string>();
        }
    }
}
