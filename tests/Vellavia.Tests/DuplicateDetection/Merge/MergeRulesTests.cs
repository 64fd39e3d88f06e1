/*
 * Checks the merge rules one list at a time. Each rule list is deserialized into a MergeField and
 * merged over three contact records built from shared metadata, and the first record is the
 * master. Results are turned into invariant strings for comparison. A second path, Merger with
 * attribute-driven rules on plain classes, picks the longest of consistent street values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vellavia.DuplicateDetectionPlus.Model.MergeModels;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules;
using Vellavia.Utilities.Merge;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Merge
{
    /// <summary>The merge rules as MultiRecordMergeDetailsAction runs them: an attribute merge configuration's rules read
    /// through MergeRuleBinder into a MergeField, merged over the candidate records (the master first).</summary>
    public class MergeRulesTests
    {
        /// <summary>
        /// Attribute types by logical name; Metadata.Read turns them into the attribute metadata
        /// the candidates and rules look fields up in.
        /// </summary>
        const string Contact = """
            { "logicalName": "contact", "attributes": { "firstname": "String", "city": "String", "email": "String", "phone1": "String", "phone2": "String",
              "visits": "Integer", "amount": "Money", "tags": "Virtual", "createdon": "DateTime" } }
            """;

        /// <summary>
        /// The master first: Jo, Leeds, visits 2, amount 10. Then jo, York, visits 3, amount 5.
        /// Then Joanne, leeds, with no visits, amount 1. Email and phone2 are blank in one record
        /// each.
        /// </summary>
        static readonly string[] Records =
        {
            """{ "firstname": "Jo", "city": "Leeds", "phone1": "111", "phone2": "222", "visits": 2, "amount": { "money": 10 }, "tags": { "options": [ 1, 2 ] }, "createdon": { "dateTime": "2020-01-01T00:00:00Z" } }""",
            """{ "firstname": "jo", "city": "York", "email": "jo@a.com", "phone1": "222", "visits": 3, "amount": { "money": 5 }, "tags": { "options": [ 2, 3 ] }, "createdon": { "dateTime": "2021-01-01T00:00:00Z" } }""",
            """{ "firstname": "Joanne", "city": "leeds", "email": "jo@b.com", "phone1": "333", "phone2": "222", "amount": { "money": 1 }, "tags": { "options": [ 2 ] }, "createdon": { "dateTime": "2022-01-01T00:00:00Z" } }"""
        };

        static object Merge(string rules)
        {
            // Each attribute becomes a FieldInformation of its type name, the same list for every
            // candidate.
            var metadata = Metadata.Read(JObject.Parse(Contact)).Attributes.ToDictionary(a => a.LogicalName);
            var fields = metadata.Values.Select(a => new FieldInformation { LogicalName = a.LogicalName, Type = a.AttributeTypeName.Value }).ToList();
            // Each record's attributes are wrapped in contact JSON, read into an Entity, and given
            // a fresh id as a candidate, keeping Records' order.
            var candidates = Records
                .Select(r => Values.ReadEntity(JObject.Parse("{ \"logicalName\": \"contact\", \"attributes\": " + r + " }")))
                .Select(e => new MergeCandidateRecord(Guid.NewGuid(), e.Attributes.ToDictionary(a => a.Key, a => a.Value), fields, metadata, null, null))
                .ToList();
            // TypeNameHandling.Auto with MergeRuleBinder maps each "$type" short name, such as
            // "Sum", to a rule class; unknown properties of a rule go unchecked here.
            var field = new MergeField
            {
                FieldName = "field",
                Rules = JsonConvert.DeserializeObject<IMergeRuleImplementation[]>(rules, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Binder = new MergeRuleBinder() })
            };
            return field.Merge(candidates);
        }

        /// <summary>
        /// Option sets are sorted so their order does not matter, and numbers and money are written
        /// in the invariant culture so "16" and "5" compare exactly.
        /// </summary>
        static string Show(object value) => value switch
        {
            null => null,
            DataCollection<OptionSetValue> options => string.Join(",", options.Select(o => o.Value).OrderBy(v => v)),
            Money money => money.Value.ToString(CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        [Theory]
        // the master's value; sums of numbers and money, blanks left out
        [InlineData("""[ { "$type": "UseMaster", "SourceField": "city" } ]""", "Leeds")]
        [InlineData("""[ { "$type": "Sum", "SourceField": "visits" } ]""", "5")]
        [InlineData("""[ { "$type": "Sum", "SourceField": "amount" } ]""", "16")]
        // the values joined, with or without blanks; the options of any record, or of every record
        [InlineData("""[ { "$type": "Concatenate", "SourceField": "email", "Delimiter": "; " } ]""", "jo@a.com; jo@b.com")]
        [InlineData("""[ { "$type": "Concatenate", "SourceField": "email", "IncludeBlanks": true } ]""", ",jo@a.com,jo@b.com")]
        [InlineData("""[ { "$type": "Concatenate", "SourceField": "phone2", "Unique": true, "Sorted": true } ]""", "222")]
        [InlineData("""[ { "$type": "Union", "SourceField": "tags" } ]""", "1,2,3")]
        [InlineData("""[ { "$type": "Intersect", "SourceField": "tags" } ]""", "2")]
        // the most common value (grouped without case, then the commonest spelling), of the records a filter keeps, of a group sorted
        [InlineData("""[ { "$type": "Mode", "SourceField": "city" } ]""", "Leeds")]
        [InlineData("""[ { "$type": "Mode", "SourceField": "city", "FilterExpression": "visits >= 3" } ]""", "York")]
        [InlineData("""[ { "$type": "Mode", "SourceField": "firstname", "GroupByField": "phone2" } ]""", "Jo")]
        [InlineData("""[ { "$type": "Mode", "SourceField": "firstname", "GroupByField": "phone2", "SourceFieldSortExpression": "createdon DESC" } ]""", "Joanne")]
        // a draw gives no value, so the next rule is tried; a draw allowed takes the first group
        [InlineData("""[ { "$type": "Mode", "SourceField": "phone1" }, { "$type": "StaticValue", "Value": "none" } ]""", "none")]
        [InlineData("""[ { "$type": "Mode", "SourceField": "phone1", "AllowDrawConflicts": true }, { "$type": "StaticValue", "Value": "none" } ]""", "111")]
        // the commonest value over several fields, or the next commonest
        [InlineData("""[ { "$type": "MultiFieldMode", "SourceFields": [ "phone1", "phone2" ], "Priority": 1 } ]""", "222")]
        [InlineData("""[ { "$type": "MultiFieldMode", "SourceFields": [ "phone1", "phone2" ], "Priority": 2 } ]""", "111")]
        // the first record a filter keeps, in a sort's order; a tie in the sort between different values is a draw
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "firstname", "FilterExpression": "amount > 2", "SortExpression": "createdon DESC" } ]""", "jo")]
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "firstname", "SortExpression": "phone2 DESC" } ]""", null)]
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "firstname", "SortExpression": "phone2 DESC", "AllowDrawConflicts": true } ]""", "Jo")]
        // the rules after FilterAndSort see only the records it kept
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "phone2", "FilterExpression": "amount < 8", "AllowDrawConflicts": true }, { "$type": "UseMaster", "SourceField": "firstname" } ]""", "jo")]
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "phone2", "FilterExpression": "amount > 100" }, { "$type": "UseMaster", "SourceField": "firstname" } ]""", null)]
        // the first value wins, an empty string being no value
        [InlineData("""[ { "$type": "UseMaster", "SourceField": "email" }, { "$type": "StaticValue", "Value": "x" } ]""", "x")]
        [InlineData("""[ { "$type": "StaticValue", "Value": "" }, { "$type": "StaticValue", "Value": "x" } ]""", null)]
        public void MergeFieldTakesTheFirstValueOfItsRules(string rules, string expected)
        {
            // Sums: visits 2 + 3 = 5, the blank left out, and money 10 + 5 + 1 = 16. IncludeBlanks
            // keeps the master's missing email as an empty first entry before ",". Mode groups
            // Leeds and leeds 2 to 1 over York, and the visits filter keeps only York. Mode by
            // phone2 uses the records sharing 222, Jo and Joanne, and sorting by newest createdon
            // puts Joanne first. Over phone1 and phone2, 222 occurs 3 times; 111 and 333 tie at
            // once, and priority 2 gives 111. Filtering on amount over 2 keeps Jo and jo, and the
            // 2021 record jo sorts first. Sorting on phone2 ties Jo and Joanne at 222, which is a
            // draw. A StaticValue of "" ends the list with null, so "x" is never used.
            Assert.Equal(expected, Show(Merge(rules)));
        }

        [Theory]
        [InlineData("""[ { "$type": "FilterAndSort", "SourceField": "firstname" } ]""", "Either FilterExpression or SortExpression must be specified")]
        [InlineData("""[ { "$type": "Sum", "SourceField": "firstname" } ]""", "Field firstname is of type System.String. Sum merge only supports")]
        [InlineData("""[ { "$type": "Sum", "SourceField": "lastname" } ]""", "Unknown field lastname")]
        [InlineData("""[ { "$type": "MultiFieldMode", "SourceFields": [ "phone1", "phone3" ], "Priority": 1 } ]""", "Field 'phone3' does not exist in source table")]
        public void MergeFieldReportsARuleThatCannotRun(string rules, string message)
        {
            // Merge wraps a rule's failure in an ApplicationException with a fixed message, so the
            // cause is read from the inner exception; only its start is compared.
            var error = Assert.Throws<ApplicationException>(() => Merge(rules));

            Assert.Equal("Error processing merge rule for field", error.Message);
            Assert.StartsWith(message, error.InnerException.Message);
        }

        public class Address
        {
            public string Street { get; set; }
        }

        public class MergedAddress
        {
            /// <summary>
            /// The merged Street is filled from Address.Street by LongestStringMerge, with
            /// EnsureConsistent set.
            /// </summary>
            [LongestStringMerge(1, typeof(Address), EnsureConsistent = true)]
            public string Street { get; set; }
        }

        [Theory]
        [InlineData("12 High St|12 High Street|", "12 High Street")]
        [InlineData("12 High St|14 High Street|", null)]
        public void LongestStringMergeTakesTheLongestOfConsistentValues(string streets, string merged)
        {
            // The trailing separator makes a third, empty entry, which becomes a null Street.
            var candidates = streets.Split('|').Select(s => new Address { Street = s.Length == 0 ? null : s }).ToList();

            // "12 High St" and "12 High Street" agree, so the longer wins despite the null; "12"
            // against "14" do not agree, and the merge gives null.
            Assert.Equal(merged, Merger<MergedAddress, Address>.Merge(candidates).Street);
        }
    }
}
