namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
    /// <summary>The form of the queued merge requests: Organization Service requests, or Web API requests</summary>
    internal enum OutputFormat
    {
        /// <summary>
        /// Requests are serialized as they are; system requests are wrapped into an action first.
        /// </summary>
        OrganizationSvc,
        WebApi
    }
}
