/*
 * Runs dedupe rules against three fixed contacts and reports the ones each rule finds as a sorted,
 * comma-separated list of their full names, A, B and C. Duplicates builds a fresh organisation
 * from the Organisation JSON on every call, so rows share no state. It parses each rule string
 * into a rule set, then filters and re-tests candidates against a master contact that is never
 * stored. The phone, company name and domain field configurations seeded with the contacts supply
 * the standardised fields that several rules read.
 */
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json.Linq;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules;
using Vellavia.Utilities.D365.Metadata;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Dedupe
{
    /// <summary>The dedupe rules as DuplicateDetectionAction runs them: the configuration's JSON read through the binder, the
    /// candidates queried with the rule's filter and columns, then each candidate tested with IsMatch.</summary>
    public class DedupeRulesTests
    {
        /// <summary>
        /// A and B share a last name, and their first names differ by one letter. A is in the UK,
        /// has donotemail false, interests 1 and 2, a personal email, and filled standardised
        /// phone, company and domain fields. B is in France, has donotemail true and interest 3,
        /// and has a generic info address on the same domain but no standardised company. C has a
        /// different name, a company and no email, phone or country. MATCHOPTIONS is filled in by
        /// Duplicates.
        /// </summary>
        const string Organisation = """
            { "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "primaryName": "fullname", "attributes": {
                "contactid": "Uniqueidentifier", "fullname": "String", "firstname": "String", "lastname": "String", "emailaddress1": "String",
                "emailaddress2": "String", "telephone1": "String", "vellavia_telephone1std": "String", "vellavia_emaildomain": "String",
                "vellavia_company": "String", "vellavia_companystd": "String", "address1_country": "String", "donotemail": "Boolean", "vellavia_interests": "Virtual" } } ],
              "records": [
                { "logicalName": "contact", "attributes": { "fullname": "A", "firstname": "Jonathan", "lastname": "Smith", "emailaddress1": "jon.smith@googlemail.com",
                  "telephone1": "01234 567890", "vellavia_telephone1std": "+441234567890", "vellavia_emaildomain": "acme.co.uk", "vellavia_company": "Acme Trading Ltd", "vellavia_companystd": "ACME",
                  "address1_country": "UK", "donotemail": false, "vellavia_interests": { "options": [ 1, 2 ] } } },
                { "logicalName": "contact", "attributes": { "fullname": "B", "firstname": "Jonathon", "lastname": "Smith", "emailaddress1": "info@acme.co.uk",
                  "vellavia_emaildomain": "acme.co.uk", "vellavia_company": "ACME TRADING LIMITED", "address1_country": "France", "donotemail": true,
                  "vellavia_interests": { "options": [ 3 ] } } },
                { "logicalName": "contact", "attributes": { "fullname": "C", "firstname": "Mary", "lastname": "Jones", "vellavia_company": "Jones & Co", "donotemail": false } },
                { "logicalName": "vellavia_phonenumberfield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "telephone1",
                  "vellavia_standardizedattributename": "vellavia_telephone1std", "vellavia_defaultcountrycode": 44, "vellavia_currentcountryformattype": { "option": 2 },
                  "vellavia_defaultformattype": { "option": 3 }, "statecode": { "option": 0 }, "statuscode": { "option": 1 } } },
                { "logicalName": "vellavia_companynamefield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "vellavia_company",
                  "vellavia_standardizedattributename": "vellavia_companystd", "vellavia_parseoptions": "Default", "vellavia_matchoptions": "MATCHOPTIONS",
                  "vellavia_ignorespaces": false, "statuscode": { "option": 1 } } },
                { "logicalName": "vellavia_domainfield", "attributes": { "vellavia_entityname": "contact", "vellavia_attributename": "emailaddress1",
                  "vellavia_standardizedattributename": "vellavia_emaildomain", "vellavia_excludetld": false, "statecode": { "option": 0 }, "statuscode": { "option": 1 } } } ] }
            """;

        /// <summary>The names of the contacts the rule finds as duplicates of a contact with the given attributes.</summary>
        static string Duplicates(string rule, string master)
        {
            // MATCHOPTIONS becomes the MatchOptions value a newly constructed CHName carries, so
            // the seeded company name field uses the same options as a rule that sets none.
            var scenario = JObject.Parse(Organisation.Replace("MATCHOPTIONS", new DuplicateDetectionPlus.Model.Rules.DeDupeRules.CHName().MatchOptions.ToString()));
            var org = Host.NewOrganisation();
            // The seeded records carry no ids, so each gets a new GUID before it enters the store.
            org.Initialize(scenario["records"].Select(r => Values.ReadEntity((JObject)r)).Select(e => { e.Id = System.Guid.NewGuid(); return e; }));
            org.InitializeMetadata(scenario["metadata"].Select(m => Metadata.Read((JObject)m)));
            // Every query goes through a recording wrapper around the organisation's service.
            var service = new RecordingOrganizationService(org.GetOrganizationService());

            var configuration = new Entity("vellavia_dedupeplusconfiguration") { ["vellavia_definition"] = rule };
            // The rule JSON, with its $type discriminators, is bound into a rule set that is then
            // used through the implementation interface.
            var implementation = (IDeDupeRuleImplementation)new DeDupePlusRules(configuration, new DedupeRuleBinder()).RuleSet;
            var masterRecord = Values.ReadEntity(JObject.Parse("{ \"logicalName\": \"contact\", \"attributes\": " + master + " }"));
            // GetCandidateFilter builds the criteria from the master record and returns, through
            // columns, the attributes the later IsMatch calls need.
            var query = new QueryExpression("contact") { Criteria = implementation.GetCandidateFilter(masterRecord, service, new MetadataCache(service), "contact", out var columns) };
            query.ColumnSet = new ColumnSet(columns);
            // fullname is added because the result is built from it, and the rule's own columns
            // need not include it.
            query.ColumnSet.AddColumn("fullname");
            // Candidates that pass the filter are checked again with IsMatch. The names are then
            // sorted and joined, so no match gives an empty string.
            return string.Join(",", service.RetrieveMultiple(query).Entities
                .Where(candidate => implementation.IsMatch(masterRecord, candidate))
                .Select(candidate => candidate.GetAttributeValue<string>("fullname")).OrderBy(name => name));
        }

        [Theory]
        // the gmail/googlemail alternative of an email; a generic prefix found or ignored; blanks matching blanks only when allowed
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "emailaddress1" }""", """{ "emailaddress1": "Jon.Smith@gmail.com" }""", "A")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "emailaddress1" }""", """{ "emailaddress1": "info@acme.co.uk" }""", "B")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "emailaddress1", "IgnoreEmailGenerics": true }""", """{ "emailaddress1": "info@acme.co.uk" }""", "")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "emailaddress1", "AllowBlankMatch": true }""", """{ "lastname": "Smith" }""", "C")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "emailaddress1" }""", """{ "lastname": "Smith" }""", "")]
        // a misspelling rate (Levenshtein distance within the rate of the length) and a common prefix
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "firstname", "MisspellingRate": 20 }""", """{ "firstname": "Jonathan" }""", "A,B")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "firstname", "MisspellingRate": 10 }""", """{ "firstname": "Jonathan" }""", "A")]
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "lastname", "MinimumPrefixLength": 3 }""", """{ "lastname": "Smithers" }""", "A,B")]
        // a phone number compared in its standardised form
        [InlineData("""{ "$type": "ExactMatch", "BaseFieldName": "telephone1" }""", """{ "telephone1": "+44 (0)1234 567890" }""", "A")]
        public void ExactMatchComparesValuesAndTheirAlternatives(string rule, string master, string duplicates)
        {
            // For the misspelling rows, A and B's first names differ by one letter over eight. 1
            // is within 20% of 8 (1.6), so B matches at rate 20, but it exceeds 10% of 8 (0.8), so
            // only A matches at 10. The phone row finds A alone, the only contact with a
            // standardised number. The first email row matches despite differing in case.
            Assert.Equal(duplicates, Duplicates(rule, master));
        }

        [Theory]
        // a company name found through the standardised name of its company name field, or compared with each record's name
        [InlineData("""{ "$type": "CHName", "BaseFieldName": "vellavia_company" }""", """{ "vellavia_company": "Acme Trading Limited" }""", "A")]
        [InlineData("""{ "$type": "CHName", "BaseFieldName": "vellavia_company", "IgnoreSpaces": true }""", """{ "vellavia_company": "Acme Trading Limited" }""", "A,B")]
        [InlineData("""{ "$type": "CHName", "BaseFieldName": "vellavia_company" }""", """{ "vellavia_company": "" }""", "")]
        [InlineData("""{ "$type": "FuzzyName", "BaseFirstNameAttribute": "firstname", "BaseLastNameAttribute": "lastname", "MatchLevel": "Forename" }""", """{ "firstname": "Jon", "lastname": "Smith" }""", "")]
        [InlineData("""{ "$type": "FuzzyName", "BaseFirstNameAttribute": "firstname", "BaseLastNameAttribute": "lastname", "MatchLevel": "Initial" }""", """{ "firstname": "Jon", "lastname": "Smith" }""", "A,B")]
        [InlineData("""{ "$type": "Intersect", "BaseFieldName": "vellavia_interests" }""", """{ "vellavia_interests": { "options": [ 2, 5 ] } }""", "A")]
        [InlineData("""{ "$type": "Intersect", "BaseFieldName": "vellavia_interests" }""", """{ "vellavia_interests": null }""", "")]
        [InlineData("""{ "$type": "NoConflict", "BaseFieldName": "address1_country" }""", """{ "address1_country": "uk" }""", "A,C")]
        [InlineData("""{ "$type": "NoConflict", "BaseFieldName": "address1_country" }""", """{ "address1_country": null }""", "A,B,C")]
        [InlineData("""{ "$type": "MultiField", "BaseFieldNames": [ "emailaddress1", "emailaddress2" ], "MatchingFieldNames": [ "emailaddress1", "emailaddress2" ] }""", """{ "emailaddress2": "jon.smith@gmail.com" }""", "A")]
        [InlineData("""{ "$type": "MultiField", "BaseFieldNames": [ "emailaddress1" ], "MatchingFieldNames": [ "emailaddress1" ], "IgnoreEmailGenerics": true }""", """{ "emailaddress1": "info@acme.co.uk" }""", "")]
        [InlineData("""{ "$type": "StaticValue", "BaseFieldName": "donotemail", "FieldValue": "true" }""", """{ "donotemail": true }""", "B")]
        [InlineData("""{ "$type": "StaticValue", "BaseFieldName": "donotemail", "FieldValue": "true", "Invert": true }""", """{ "donotemail": false }""", "A,C")]
        [InlineData("""{ "$type": "StaticValue", "BaseFieldName": "address1_country", "FieldValue": "UK" }""", """{ "address1_country": null }""", "")]
        [InlineData("""{ "$type": "StaticValue", "BaseFieldName": "address1_country", "FieldValue": "" }""", """{ "address1_country": null }""", "C")]
        public void RulesMatchAndRejectAsConfigured(string rule, string master, string duplicates)
        {
            // Worked examples: Intersect with options 2 and 5 finds A, whose options 1 and 2 share
            // the 2. NoConflict with "uk" keeps A (UK) and C (no country) but drops B (France).
            // CHName with IgnoreSpaces adds B, whose company differs from the master's only in
            // case. StaticValue with an empty FieldValue returns C, the one contact with no
            // country.
            Assert.Equal(duplicates, Duplicates(rule, master));
        }

        [Theory]
        // And needs every child; Or takes any, and a child with no restriction (NoConflict on a blank) lets every record through
        [InlineData("""{ "$type": "Multi", "Operator": "And", "Children": [ { "$type": "ExactMatch", "BaseFieldName": "lastname" }, { "$type": "NoConflict", "BaseFieldName": "address1_country" } ] }""", """{ "lastname": "Smith", "address1_country": "UK" }""", "A")]
        [InlineData("""{ "$type": "Multi", "Operator": "Or", "Children": [ { "$type": "ExactMatch", "BaseFieldName": "lastname" }, { "$type": "ExactMatch", "BaseFieldName": "firstname" } ] }""", """{ "lastname": "Jones", "firstname": "Jonathan" }""", "A,C")]
        [InlineData("""{ "$type": "Multi", "Operator": "Or", "Children": [ { "$type": "ExactMatch", "BaseFieldName": "emailaddress1" }, { "$type": "NoConflict", "BaseFieldName": "address1_country" } ] }""", """{ "emailaddress1": "nobody@example.com" }""", "A,B,C")]
        // Not inverts its child; a negative weight counts only when its rule matches
        [InlineData("""{ "$type": "Not", "Child": { "$type": "ExactMatch", "BaseFieldName": "lastname" } }""", """{ "lastname": "Smith" }""", "C")]
        [InlineData("""{ "$type": "WeightedMulti", "MinimumThreshold": 10, "Children": [ { "Weight": 10, "Rule": { "$type": "ExactMatch", "BaseFieldName": "lastname" } }, { "Weight": -5, "Rule": { "$type": "Not", "Child": { "$type": "ExactMatch", "BaseFieldName": "firstname" } } } ] }""", """{ "lastname": "Smith", "firstname": "Jonathan" }""", "A")]
        // the threshold reached by some of the children, also by one without a filter (Not)
        [InlineData("""{ "$type": "WeightedMulti", "MinimumThreshold": 10, "Children": [ { "Weight": 10, "Rule": { "$type": "ExactMatch", "BaseFieldName": "lastname" } }, { "Weight": 10, "Rule": { "$type": "ExactMatch", "BaseFieldName": "firstname" } } ] }""", """{ "lastname": "Jones", "firstname": "Jonathan" }""", "A,C")]
        [InlineData("""{ "$type": "WeightedMulti", "MinimumThreshold": 5, "Children": [ { "Weight": 10, "Rule": { "$type": "ExactMatch", "BaseFieldName": "lastname" } }, { "Weight": 5, "Rule": { "$type": "Not", "Child": { "$type": "ExactMatch", "BaseFieldName": "firstname" } } } ] }""", """{ "lastname": "Jones", "firstname": "Jonathan" }""", "B,C")]
        [InlineData("""{ "$type": "WeightedMulti", "MinimumThreshold": 15, "Children": [ { "Weight": 10, "Rule": { "$type": "ExactMatch", "BaseFieldName": "lastname" } }, { "Weight": 5, "Rule": { "$type": "NoConflict", "BaseFieldName": "address1_country" } } ] }""", """{ "lastname": "Smith", "address1_country": "France" }""", "B")]
        public void CompositeRulesCombineTheirChildren(string rule, string master, string duplicates)
        {
            // First WeightedMulti row: A scores 10 for the last name, and its first name equals
            // the master's, so the Not child adds nothing; 10 ≥ 10 passes. B scores 10 − 5 = 5 and
            // C scores 0. In the threshold-15 row, B reaches 10 + 5 for the same last name and no
            // conflict with France. A gets only 10, because UK conflicts, and C gets only 5.
            Assert.Equal(duplicates, Duplicates(rule, master));
        }

        [Theory]
        // the standardised domain of the email, unless it is an excluded domain
        [InlineData("""{ "$type": "Domain", "BaseFieldNames": [ "emailaddress1" ], "MatchingFieldNames": [ "emailaddress1" ] }""", """{ "emailaddress1": "sales@Acme.co.uk" }""", "A,B")]
        [InlineData("""{ "$type": "Domain", "BaseFieldNames": [ "emailaddress1" ], "MatchingFieldNames": [ "emailaddress1" ], "ExcludedDomains": [ "acme.co.uk" ] }""", """{ "emailaddress1": "sales@acme.co.uk" }""", "")]
        [InlineData("""{ "$type": "Domain", "BaseFieldNames": [ "emailaddress1" ], "MatchingFieldNames": [ "emailaddress1" ], "ExcludeTLD": true }""", """{ "emailaddress1": "sales@acme.co.uk" }""", "")]
        public void DomainMatchesTheStandardisedDomain(string rule, string master, string duplicates)
        {
            // The master's "Acme.co.uk" matches A and B, both stored with the standardised domain
            // acme.co.uk, even though B's own address is a generic one. Excluding that domain, or
            // setting ExcludeTLD, leaves no match.
            Assert.Equal(duplicates, Duplicates(rule, master));
        }
    }
}
