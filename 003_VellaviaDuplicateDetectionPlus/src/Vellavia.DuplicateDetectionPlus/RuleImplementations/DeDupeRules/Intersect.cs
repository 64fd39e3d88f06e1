/*
 * Matches records whose multi-select option set shares at least one value with the master record's
 * option set. GetCandidateFilter reads the master's option values into the _value set and picks
 * the target attribute. IsMatch then reuses that state for each candidate, so GetCandidateFilter
 * must run first on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    class Intersect : Model.Rules.DeDupeRules.Intersect, IDeDupeRuleImplementation
    {
        private string _targetAttributeName;
        private HashSet<int> _value;

        /// <inheritdoc />
        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName) => new[] {BaseFieldName};

        /// <inheritdoc />
        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName) => new[] {MatchingFieldName};

        /// <inheritdoc />
        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // Only a null MatchingFieldName falls back to BaseFieldName here.
            _targetAttributeName = MatchingFieldName ?? BaseFieldName;
            columnset = new[] { _targetAttributeName };
            _value = null;
            if (masterRecord.Contains(BaseFieldName) && masterRecord[BaseFieldName] != null)
                _value = new HashSet<int>(((DataCollection<OptionSetValue>)masterRecord[BaseFieldName]).Select(osv => osv.Value));
            // A missing or empty master selection gives the contradiction filter, so no candidates
            // come back.
            return _value != null && _value.Count > 0
                ? new FilterExpression
                    {
                        Conditions =
                        {
                            new ConditionExpression(_targetAttributeName, (ConditionOperator)System.Enum.Parse(typeof(ConditionOperator), "ContainValues"), _value.Cast<object>().ToArray()),
                        }
                    }
                : DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName);
        }
        /// <inheritdoc />
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {
            if (_value == null || _value.Count == 0) return false;
            candidateRecord.Attributes.TryGetValue(_targetAttributeName, out var value);
            if (value == null) return false;
            var set = new HashSet<int>(((DataCollection<OptionSetValue>)value).Select(osv => osv.Value));
            // Example: a master set of {1, 2} and a candidate with {2, 5} intersect to {2}, so the
            // count is 1 and the records match.
            set.IntersectWith(_value);
            return set.Count > 0;
        }
    }
}
