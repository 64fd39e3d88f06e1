using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    /// <summary>A merge rule read from a configuration: the value it gives a field of the master record from the merge candidates</summary>
    public interface IMergeRuleImplementation
    {
        /// <summary>The merged value, or null for none (the next rule is tried); a rule may narrow <paramref name="records"/> for the rules after it</summary>
        object Merge(List<MergeCandidateRecord> records);

        /// <summary>Renames the fields the rule reads by <paramref name="fieldMappings"/> (old name → new name)</summary>
        void SwitchFieldNames(IDictionary<string, string> fieldMappings);
    }
}
