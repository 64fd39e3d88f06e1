/*
 * Data holder grouping field mappings with a list of entity type names.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.SearchModels
{
	public class GlobalSearchMetadata
	{
		public List<GlobalSearchMapping> FieldMapping { get; set; }
		public string[] EntityTypes { get; set; }
	}
}
