/*
 * Data holder for a named, labelled, typed field with a MapsTo dictionary of string keys to string
 * arrays.
 */
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.SearchModels
{
	public class GlobalSearchMapping
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Type { get; set; }
		public Dictionary<string, string[]> MapsTo { get; set; }
	}
}
