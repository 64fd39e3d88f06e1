/*
 * Data holder pairing an entity name with a list of field names.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.SearchModels
{
	public class GlobalSearchDedupeRule
	{
		public string EntityName { get; set; }
		public List<string> FieldNames { get; set; }
	}
}
