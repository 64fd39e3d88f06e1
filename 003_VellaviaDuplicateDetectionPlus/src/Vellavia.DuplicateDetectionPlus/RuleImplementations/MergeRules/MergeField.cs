using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.RuleImplementations;
using Vellavia.Utilities.Common;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class MergeField
    {
        #region Properties
        
        public string FieldName { get; set; }

        public IMergeRuleImplementation[] Rules { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Merges the field for the merge candidates by applying the <see cref="Rules">rules</see> in order.
        /// The first rule to return a value will be the value used for that field. Returning null from a field rule
        /// is equivalent to not returning a value for that field.
        /// </summary>
        /// <param name="records">All the <see cref="MergeCandidateRecord">MergeCandidateRecords</see> for this particular merge</param>
        /// <returns>The value that should be set for this field in the Master record, or null</returns>
        public object Merge(List<MergeCandidateRecord> records)
        {
            //  Anything implementing the merge field can be sure that the incoming records collection can be modified
            records = new List<MergeCandidateRecord>(records);

            try
            {
                // Select is lazy, so rules run only until one returns non-null, and later rules
                // see any changes earlier rules made to this shared copy.
                var value =
                    Rules
                        .Select(r => r.Merge(records))
                        .FirstOrDefault(v => v != null);
                
                // An empty string still stops the later rules, but the caller gets null for it.
                if (value is string stringValue && stringValue.Length == 0)
                    value = null;

                return value;
            }
            catch (Exception e)
            {
                // Wraps any rule failure so the failing field can be identified.
                throw new ApplicationException($"Error processing merge rule for {FieldName}", e);
            }
        }

        internal void SwitchFieldNames(IDictionary<string, string> fieldMappings)
        {
            Rules.ForEach(rule => rule.SwitchFieldNames(fieldMappings));
        }

        #endregion
    }
}
