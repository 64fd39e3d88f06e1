/*
 * Plain data for one record in a merge: its identity, field values keyed by name, and
 * ExcludedAgainst as a Guid set, which gives fast lookups and drops duplicate Ids.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class MergingRecord
    {
        public string RecordName { get; set; }

        public string RecordType { get; set; }

        public Guid RecordId { get; set; }

        public Dictionary<string, object> Rows { get; set; }

        public HashSet<Guid> ExcludedAgainst { get; set; }

        public string SubTitle { get; set; }

        public bool CannotBeMaster { get; set; }
    }
}
