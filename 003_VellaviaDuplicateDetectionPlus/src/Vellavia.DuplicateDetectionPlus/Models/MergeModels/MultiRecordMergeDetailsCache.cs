/*
 * Holds three lists of Dataverse Entity records, for user settings, UI settings and currencies.
 * Each starts empty, and only this assembly can replace a list, although any caller can add to
 * one.
 */
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;

namespace Vellavia.DuplicateDetectionPlus.Models.MergeModels
{
    public class MultiRecordMergeDetailsCache
    {
        public MultiRecordMergeDetailsCache()
        {
            UserSettings = new List<Entity>();
            UiSettings = new List<Entity>();
            Currencies = new List<Entity>();
        }

        public List<Entity> UserSettings { get; internal set; }
        public List<Entity> UiSettings { get; internal set; }
        public List<Entity> Currencies { get; internal set; }
    }
}
