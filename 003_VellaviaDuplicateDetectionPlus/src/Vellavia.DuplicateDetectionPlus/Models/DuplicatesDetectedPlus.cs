/*
 * Result tree for a duplicate search. The top object holds per-target DedupeRuleResults, a ghost
 * MasterRecord and a search-all flag. Each DedupeRuleResults lists RecordMatch entries, and each
 * RecordMatch lists the RuleMatch entries that name the matching rule and carry its
 * DedupeRuleMatchResult. Constructors create every collection and the ghost record, so a fresh
 * result can be filled without null checks.
 */
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models
{
    public class DuplicatesDetectedPlus
    {
        public List<DedupeRuleResults> DedupeRuleResults { get; set; }
        public MasterRecord GhostRecord { get; set; }
        public bool SearchAllEnabled { get; set; }
        public DuplicatesDetectedPlus()
        {
            this.DedupeRuleResults = new List<DedupeRuleResults>();

            // Created empty rather than left null, so callers can write into GhostRecord.Fields
            // straight away.
            this.GhostRecord = new MasterRecord();
        }
    }

    public class DedupeRuleResults
    {
        public string TargetType { get; set; }
        public List<RecordMatch> RecordMatches { get; set; }
        /// <summary>
        /// These three setters are internal, so only this assembly can assign them; outside code
        /// sees them as read-only.
        /// </summary>
        public string CollectionName { get; internal set; }
        public bool CanBeMerged { get; internal set; }
        public string LogicalName { get; internal set; }

        public DedupeRuleResults()
        {
            this.RecordMatches = new List<RecordMatch>();
        }
    }

    public class MasterRecord
    {
        public Guid RecordId { get; set; }
        public string LogicalName { get; set; }
        public string PrimaryNameColumn { get; internal set; }
        /// <summary>
        /// Values are typed as object, so one dictionary can hold attribute values of mixed types
        /// keyed by name.
        /// </summary>
        public Dictionary<string, object> Fields { get; set; }
        public List<FieldDetails> UsedFields { get; internal set; }

        public MasterRecord()
        {
            this.Fields = new Dictionary<string, object>();
            this.UsedFields = new List<FieldDetails>();
        }
    }

    public class FieldDetails
    {
        public string LogicalName { get; set; }
        public string DisplayName { get; set; }
    }

    public class RecordMatch
    {
        public Guid RecordId { get; set; }
        public List<RuleMatch> RuleMatches { get; set; }

        public RecordMatch()
        {
            this.RuleMatches = new List<RuleMatch>();
        }
    }

    public class RuleMatch
    {
        public Guid RuleId { get; set; }
        public string RuleName { get; set; }
        /// <summary>
        /// Internal setter: only this assembly attaches the match detail to a rule match.
        /// </summary>
        public DedupeRuleMatchResult RuleResult { get; internal set; }
    }

}
