namespace Vellavia.DuplicateDetectionPlus
{
    /// <summary>The statecode of a dedupe configuration (vellavia_dedupeplusconfiguration)</summary>
    public enum dedupeconfiguration_statecode
    {
        /// <summary>
        /// These values must match the statecode integers stored on the record.
        /// </summary>
        Active = 0,
        Inactive = 1
    }
}
