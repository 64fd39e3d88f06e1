/*
 * Plain data that names a master record by entity logical name and Id, with subordinate and quick
 * merge candidate Ids and per-field row values keyed by name.
 */
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class MergeRuleMaster
    {
        public string LogicalName { get; set; }

        public Guid RecordId { get; set; }

        public Guid[] SubordinateIds { get; set; }

        public IDictionary<string, object> Rows { get; set; }

        public Guid[] QuickMergeCandidateIds { get; set; }

        public string ExtensionEntityLookupField { get; set; }

        public bool IgnoreExclusions { get; set; }
    }
}
