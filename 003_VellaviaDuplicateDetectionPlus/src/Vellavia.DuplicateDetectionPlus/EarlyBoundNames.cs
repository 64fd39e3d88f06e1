namespace Vellavia.DuplicateDetectionPlus
{
    /// <summary>The early-bound names of the contact entity that the merge uses</summary>
    public static class Contact
    {
        /// <summary>
        /// Logical names are lowercase and must match the platform names exactly.
        /// </summary>
        public const string EntityLogicalName = "contact";
    }

    /// <summary>The early-bound names of the account entity that the merge uses</summary>
    public static class Account
    {
        public const string EntityLogicalName = "account";
    }

    /// <summary>The statecode of an activity (email, task, phone call...)</summary>
    public enum CompletedActivitiesState
    {
        /// <summary>
        /// These numbers are the activity statecode values stored on the record.
        /// </summary>
        Open = 0,
        Completed = 1,
        Canceled = 2
    }
}

namespace Vellavia.DuplicateDetectionPlus.Entities
{
    /// <summary>The early-bound names of a batch duplicate detection job</summary>
    public static class vellavia_batchduplicatedetectionjob
    {
        public const string EntityLogicalName = "vellavia_batchduplicatedetectionjob";

        public static class Fields
        {
            /// <summary>
            /// The constants hold lowercase logical names, while the member names keep the schema
            /// casing.
            /// </summary>
            public const string vellavia_batchduplicatedetectionjobId = "vellavia_batchduplicatedetectionjobid";
            public const string vellavia_ResolvedGroups = "vellavia_resolvedgroups";
        }
    }

    /// <summary>The early-bound names of a duplicate group found by a batch job</summary>
    public static class vellavia_batchduplicategroup
    {
        public const string EntityLogicalName = "vellavia_batchduplicategroup";

        public static class Fields
        {
            public const string vellavia_batchduplicategroupId = "vellavia_batchduplicategroupid";
            public const string vellavia_BatchDuplicateDetectionJob = "vellavia_batchduplicatedetectionjob";
        }
    }

    /// <summary>The statecode of a batch duplicate group</summary>
    public enum vellavia_batchduplicategroupState
    {
        /// <summary>
        /// These values must match the statecode integers stored on the group record.
        /// </summary>
        Active = 0,
        Inactive = 1
    }
}
