/*
 * Pairs a queued request with a flag that makes Reformat wrap it in the custom action.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
	internal class OrganizationRequestWithUser
	{
		public OrganizationRequest Request { get; set; }

		public bool System { get; set; }
	}
}
