/*
 * Groups two MergeRuleMaster values, one for contact and one for account, with an array of lead
 * ids and the dirty fields held both as a raw string and as a DirtyFields object.
 */
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using System;

namespace Vellavia.DuplicateDetectionPlus.Models.MergeModels
{
	public class LeadToContactAccountModel
	{
		public MergeRuleMaster ContactDetails { get; set; }
		public MergeRuleMaster AccountDetails { get; set; }
		public Guid[] LeadIds { get; set; }
		public string LeadDirtyFields { get; set; }
		public DirtyFields FormattedDirtyFields { get; set; }
	}
}
