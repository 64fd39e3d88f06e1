/*
 * Reads dedupe configurations and duplicate exclusions through the organization service. Both
 * GetDeDupePlusRules overloads run one query of active configurations, with the shorter one
 * covering every base entity, and wrap each row in DeDupePlusRules with the given binder.
 * GetDuplicateExclusions returns the ids paired with a record in either column of the exclusion
 * rows.
 */
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.Models;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Vellavia.DuplicateDetectionPlus.Helpers
{
    public static class DeDupePlusRulesHelper
    {
        public const string ConfigEntityName = "vellavia_dedupeplusconfiguration";
        public const string ExclusionEntityName = "vellavia_duplicateexclusion";

        /// <summary>The active dedupe configurations</summary>
        public static IEnumerable<DeDupePlusRules> GetDeDupePlusRules(IOrganizationService org, SerializationBinder ruleImplementationBinder)
        {
            return GetDeDupePlusRules(org, null, ruleImplementationBinder);
        }

        /// <summary>The active dedupe configurations of a base entity (of every entity if <paramref name="entityName"/> is null)</summary>
        public static IEnumerable<DeDupePlusRules> GetDeDupePlusRules(IOrganizationService org, string entityName, SerializationBinder ruleImplementationBinder)
        {
            var query = new QueryExpression(ConfigEntityName)
            {
                ColumnSet = new ColumnSet("vellavia_definition", "vellavia_baseentitytype", "vellavia_matchingentitytype", "vellavia_realtimeenabled", "vellavia_globalsearchenabled", "vellavia_searchallenabled")
            };
            query.Criteria.AddCondition("statecode", ConditionOperator.Equal, (int)dedupeconfiguration_statecode.Active);
            // A null name adds no condition, so configurations of every base entity are returned.
            if (entityName != null)
            {
                query.Criteria.AddCondition("vellavia_baseentitytype", ConditionOperator.Equal, entityName);
            }
            // ToList runs the query once, here, rather than on each enumeration of the result.
            return org.RetrieveMultiple(query).Entities.Select(e => new DeDupePlusRules(e, ruleImplementationBinder)).ToList();
        }

        /// <summary>The ids of the records recorded as not duplicates of the record <paramref name="recordId"/></summary>
        public static HashSet<string> GetDuplicateExclusions(IOrganizationService org, string recordId)
        {
            // Parsed so it can be compared with each exclusion's Guids; a recordId that is not a
            // Guid throws before any query runs.
            var id = new Guid(recordId);
            var query = new QueryExpression(ExclusionEntityName) { ColumnSet = new ColumnSet("vellavia_record1", "vellavia_record2") };
            // Or matches the record in either column, whichever order the pair was stored in.
            query.Criteria.FilterOperator = LogicalOperator.Or;
            query.Criteria.AddCondition("vellavia_record1", ConditionOperator.Equal, recordId);
            query.Criteria.AddCondition("vellavia_record2", ConditionOperator.Equal, recordId);
            var exclusions = org.RetrieveMultiple(query).Entities.Select(e => new DuplicateExclusion
            {
                Record1 = new Guid(e.GetAttributeValue<string>("vellavia_record1")),
                Record2 = new Guid(e.GetAttributeValue<string>("vellavia_record2"))
            });
            // Keeps the other side of each row: a row (A, B) gives B for record A and A for record
            // B. The set drops repeats, and Guid.ToString writes lower-case hyphenated ids
            // whatever case was stored.
            return new HashSet<string>(exclusions.Select(e => (e.Record1 == id ? e.Record2 : e.Record1).ToString()));
        }
    }
}
