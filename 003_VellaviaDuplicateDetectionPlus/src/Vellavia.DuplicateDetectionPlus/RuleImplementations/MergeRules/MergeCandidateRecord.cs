/*
 * Wraps one duplicate record's field values and mirrors them into an expression environment that
 * the merge rules' filter and sort expressions evaluate against. The constructor adds a null entry
 * for every expected field the caller's dictionary lacks, changing that same dictionary instance.
 * It then records each non-virtual field with an unwrapped value and a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.Model.Rules.MergeRules;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    /// <summary>
    /// Stores the information provided regarding each duplicate record and is used by
    /// the merge rules to calculate values for the outstanding duplicates.
    /// </summary>
    public class MergeCandidateRecord
    {
        public MergeCandidateRecord(Guid id, IDictionary<string, object> fields, List<FieldInformation> fieldInformation, IDictionary<string, AttributeMetadata> meta, List<FieldInformation> extendedFieldInformation, IDictionary<string, AttributeMetadata> extendedMeta, bool cannotBeMaster = false)
        {
            Fields = fields;
            ExpressionEnvironment = new ExpressionEnvironment();
            RecordId = id;
            CannotBeMaster = cannotBeMaster;

            //  Fill in any missing fields with null values
            foreach (var col in fieldInformation.Where(m => !Fields.ContainsKey(m.LogicalName)))
                Fields.Add(col.LogicalName, null);

            if (extendedFieldInformation != null)
            {
                foreach (var col in extendedFieldInformation.Where(m => !Fields.ContainsKey(m.LogicalName)))
                    Fields.Add(col.LogicalName, null);
            }
            
            // Every field in both lists is in Fields by now, so the indexer below cannot miss;
            // virtual-typed fields are left out of the environment.
            foreach (var fieldMetadata in fieldInformation.Union(extendedFieldInformation ?? new List<FieldInformation>())
                .Where(fm => fm.Type != AttributeTypeDisplayName.VirtualType))
            {
                var logicalName = fieldMetadata.LogicalName;
                var value = Fields[fieldMetadata.LogicalName];

                // Money and OptionSetValue are reduced to their decimal and int contents so
                // expressions compare plain numbers; a Money of 12.50 becomes 12.50.
                if (value is Money)
                    value = ((Money)value).Value;
                else if (value is OptionSetValue)
                    value = ((OptionSetValue)value).Value;

                var type = value?.GetType();

                // A null value has no runtime type, so the type comes from metadata: dotted names
                // look in the extended metadata, other names in the main metadata.
                if (fieldMetadata.LogicalName.Contains(@".") && extendedFieldInformation != null && extendedMeta.TryGetValue(fieldMetadata.LogicalName, out var extendedMetadata) && type == null)
                    type = extendedMetadata.GetAttributeType();
                else if (type == null && meta.TryGetValue(fieldMetadata.LogicalName, out var attributeMetadata))
                    type = attributeMetadata.GetAttributeType();

                // Metadata types get the same reduction as values, so a null Money field is typed
                // decimal and a null option set is typed int.
                if (type == typeof(Money))
                    type = typeof(decimal);
                else if (type == typeof(OptionSetValue))
                    type = typeof(int);
                
                ExpressionEnvironment.Fields.Add(new Field(logicalName, type, value));
            }
        }

        public IDictionary<string, object> Fields { get; }
        public IExpressionEnvironment ExpressionEnvironment { get; }
        public bool CannotBeMaster { get; set; }
        public Guid RecordId { get; private set; }
    }
}
