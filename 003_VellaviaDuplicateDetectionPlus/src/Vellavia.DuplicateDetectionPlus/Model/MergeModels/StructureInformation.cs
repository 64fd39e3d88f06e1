/*
 * One section of the merge structure: its name, display flags, optional separator name and
 * ReadOnly flag, with its fields as a list of FieldInformation rows.
 */
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class StructureInformation
    {
        public string SectionName { get; set; }

        public bool SectionSelector { get; set; }

        public bool Collapsed { get; set; }

        public bool SectionSeperator { get; set; }

        public string SectionSeperatorName { get; set; }

        public List<FieldInformation> Rows { get; set; }

        public bool ReadOnly { get; set; }
    }
}
