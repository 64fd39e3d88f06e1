/*
 * Pairs two record IDs, Record1 and Record2, as one exclusion.
 */
using Microsoft.Xrm.Sdk;
using System;

namespace Vellavia.DuplicateDetectionPlus.Models
{
    public class DuplicateExclusion
    {
        public Guid Record1 { get; set; }
        public Guid Record2 { get; set; }
    }
}
