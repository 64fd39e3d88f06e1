/*
 * Page-level display data held by MultiRecordMergeDetails.MetaData: a title, the formats, and
 * icons mapped by string key.
 */
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;

namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class MetadataInformation
    {
        public string PageTitle { get; set; }

        public FormatInformation Formats { get; set; }

        public IDictionary<string, string> Icons { get; set; }
    }
}
