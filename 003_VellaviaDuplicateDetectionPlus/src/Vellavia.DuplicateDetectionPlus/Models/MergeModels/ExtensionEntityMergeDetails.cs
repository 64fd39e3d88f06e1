using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.MergeModels
{
    /// <summary>
    /// Extension Entity Merge Details
    /// </summary>
	public class ExtensionEntityMergeDetails
	{
		/// <summary>
		/// Has Extenstion for the Entity
		/// </summary>
		public bool HasExtension { get; set; }

		/// <summary>
		/// Logical Name of Entity
		/// </summary>
		public string LogicalName { get; set; }

		/// <summary>
		/// Master Record ID
		/// </summary>
		public Guid MasterRecordId { get; set; }

		/// <summary>
		/// Extension Subordinate IDs
		/// </summary>
		public List<Guid> ExtensionSubordinateIds { get; set; }

		/// <summary>
		/// Rows to be Inserted/Updated/Deleted
		/// </summary>
		public Dictionary<string, object> Rows { get; set; }

        /// <summary>
        /// Updated Entity to be Updated on Master
        /// </summary>
		public Entity UpdatedEntity { get; set; }
	}
}
