/*
 * Tests the FuzzyAddress dedupe rule in two ways. Duplicates builds an in-memory organisation from
 * the JSON below, binds a rule definition and fills a master contact's address lines. It then runs
 * the rule's candidate filter and IsMatch over the retrieved contacts and returns the matched
 * names. Other tests check the errors for a missing address field, a missing global configuration
 * or an unresolvable address, and that the duplicate-check action reads the address field before
 * the licence refusal. The last theory scores address pairs directly on PafAddressScorer, with
 * relaxation flags set by reflection.
 */
using System;
using System.Linq;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json.Linq;
using Vellavia.Address.Core;
using Vellavia.Address.Core.Model;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules;
using Vellavia.Utilities.D365.Metadata;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Dedupe
{
    /// <summary>The FuzzyAddress dedupe rule: the master's address cleaned by the Postcoder service, each candidate's
    /// standardised address fields scored against it with PafAddressScorer.</summary>
    [Collection("VendorServices")]
    public class FuzzyAddressTests
    {
        /// <summary>
        /// Contacts A to F hold only standardised address parts under the address1 prefix that the
        /// address field row names, and G holds none. Their postcodes are stored as LS06 2AB and
        /// LS06 2CD while the tests type LS6 2AB, so matches rely on the postcode being normalised.
        /// Leaving the global configuration row out gives the missing-configuration error.
        /// </summary>
        const string Organisation = """
            { "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "primaryName": "fullname", "objectTypeCode": 2, "attributes": {
                "contactid": "Uniqueidentifier", "fullname": "String", "address1_line1": "String", "address1_line2": "String", "address1_line3": "String",
                "address1_city": "String", "address1_stateorprovince": "String", "address1_postalcode": "String", "address1_country": "String",
                "vellavia_address1dpt": "String", "vellavia_address1org": "String", "vellavia_address1sub": "String", "vellavia_address1bna": "String",
                "vellavia_address1bnu": "String", "vellavia_address1pob": "String", "vellavia_address1dth": "String", "vellavia_address1tho": "String",
                "vellavia_address1ddl": "String", "vellavia_address1dlo": "String", "vellavia_address1loc": "String", "vellavia_address1cnt": "String",
                "vellavia_address1pco": "String", "vellavia_address1dps": "String", "vellavia_address1cou": "String" } } ],
              "records": [
                { "logicalName": "vellavia_globaldedupeconfiguration", "attributes": { "vellavia_username": "user", "vellavia_password": "secret" } },
                { "logicalName": "vellavia_addressfield", "attributes": { "vellavia_entityname": "contact", "vellavia_street1": "address1_line1",
                  "vellavia_street2": "address1_line2", "vellavia_street3": "address1_line3", "vellavia_city": "address1_city",
                  "vellavia_stateorprovince": "address1_stateorprovince", "vellavia_postalcode": "address1_postalcode", "vellavia_country": "address1_country",
                  "vellavia_standardizedattributenameprefix": "address1", "vellavia_defaultcountrycode": "GB", "statecode": { "option": 0 }, "statuscode": { "option": 1 } } },
                { "logicalName": "contact", "attributes": { "fullname": "A", "vellavia_address1bnu": "12", "vellavia_address1tho": "HIGH STREET",
                  "vellavia_address1dlo": "HEADINGLEY", "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2AB", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "B", "vellavia_address1bnu": "14", "vellavia_address1tho": "HIGH STREET",
                  "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2AB", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "C", "vellavia_address1bna": "12A", "vellavia_address1tho": "HIGH STREET",
                  "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2AB", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "D", "vellavia_address1sub": "FLAT 1", "vellavia_address1bnu": "14",
                  "vellavia_address1tho": "HIGH STREET", "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2AB", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "E", "vellavia_address1org": "ACME TRADING", "vellavia_address1bna": "ACME HOUSE",
                  "vellavia_address1bnu": "20", "vellavia_address1tho": "MILL LANE", "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2CD", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "F", "vellavia_address1bnu": "20", "vellavia_address1tho": "MILL LANE",
                  "vellavia_address1loc": "LEEDS", "vellavia_address1pco": "LS06 2CD", "vellavia_address1cou": "GB" } },
                { "logicalName": "contact", "attributes": { "fullname": "G" } } ] }
            """;

        /// <summary>The names of the contacts the rule finds as duplicates of a contact with the given address lines,
        /// as DuplicateDetectionAction runs a rule: its candidate filter and columns, then IsMatch on each candidate.</summary>
        static string Duplicates(string rule, string[] lines, string leaveOut = null)
        {
            // Each call builds a new organisation, so no records or changes carry over between
            // cases.
            var scenario = JObject.Parse(Organisation);
            var org = Host.NewOrganisation();
            // The scenario records carry no ids, so each gets a new Guid. leaveOut drops every
            // record of one logical name, which is how a test removes a configuration row.
            org.Initialize(scenario["records"].Select(r => Values.ReadEntity((JObject)r)).Where(e => e.LogicalName != leaveOut).Select(e => { e.Id = Guid.NewGuid(); return e; }));
            org.InitializeMetadata(scenario["metadata"].Select(m => Metadata.Read((JObject)m)));
            // The rule and the metadata cache both reach the organisation through this one wrapped
            // service.
            var service = new RecordingOrganizationService(org.GetOrganizationService());

            // Only the definition is set; DeDupePlusRules reads its JSON through DedupeRuleBinder
            // to build the rule set that is cast below.
            var configuration = new Entity("vellavia_dedupeplusconfiguration") { ["vellavia_definition"] = rule };
            var implementation = (IDeDupeRuleImplementation)new DeDupePlusRules(configuration, new DedupeRuleBinder()).RuleSet;
            var master = new Entity("contact");
            // Lines fill these fields in order, so at most five may be given. {"14, High Street",
            // "Leeds LS6 2AB"} sets only line1 and line2, leaving the postcode inside line2.
            var fields = new[] { "address1_line1", "address1_line2", "address1_line3", "address1_city", "address1_postalcode" };
            for (var i = 0; i < lines.Length; i++)
            {
                master[fields[i]] = lines[i];
            }
            // The filter narrows which contacts are fetched, and columns reports the attributes
            // IsMatch will need on each candidate.
            var query = new QueryExpression("contact") { Criteria = implementation.GetCandidateFilter(master, service, new MetadataCache(service), "contact", out var columns) };
            query.ColumnSet = new ColumnSet(columns);
            // fullname is added only so that matches can be reported by name.
            query.ColumnSet.AddColumn("fullname");
            // Names are sorted and comma-joined, and no match gives the empty string.
            return string.Join(",", service.RetrieveMultiple(query).Entities
                .Where(candidate => implementation.IsMatch(master, candidate))
                .Select(candidate => candidate.GetAttributeValue<string>("fullname")).OrderBy(name => name));
        }

        /// <summary>
        /// Strict asks the cleaned addresses to agree; the next two add the rule's non-conflicting
        /// and blank-address options.
        /// </summary>
        const string Strict = """{ "$type": "FuzzyAddress", "BaseAddressLine1": "address1_line1" }""";
        const string NonConflicting = """{ "$type": "FuzzyAddress", "BaseAddressLine1": "address1_line1", "AllowNonConflictingAddressToMatch": true }""";
        const string BlankMatching = """{ "$type": "FuzzyAddress", "BaseAddressLine1": "address1_line1", "AllowBlankAddressToMatch": true }""";

        /// <summary>
        /// Under Strict, 12 High Street finds A but not C (12A), and 14 finds B but not D, which
        /// has a flat. With non-conflicting allowed, 12 finds A and C, 14 finds B and D, and Acme
        /// House, 20 Mill Lane finds both E and F. A blank master with blanks allowed finds all
        /// seven contacts, G included.
        /// </summary>
        [Theory]
        // the same address written another way matches; another house number, a number suffix or a flat in one only does not
        [InlineData(Strict, new[] { "12 high st", "Headingley", "Leeds", "", "ls6 2ab" }, "A")]
        [InlineData(Strict, new[] { "14, High Street", "Leeds LS6 2AB" }, "B")]
        // allowing non-conflicting addresses: 12 and 12A, a flat in one only, an organisation in one only
        [InlineData(NonConflicting, new[] { "12 High Street", "LS6 2AB" }, "A,C")]
        [InlineData(NonConflicting, new[] { "14 High Street", "LS6 2AB" }, "B,D")]
        [InlineData(Strict, new[] { "Acme Trading Ltd", "Acme House, 20 Mill Lane", "Leeds", "", "LS6 2CD" }, "E")]
        [InlineData(NonConflicting, new[] { "Acme House", "20 Mill Lane", "LS6 2CD" }, "E,F")]
        // a blank address finds nothing, unless blanks may match
        [InlineData(Strict, new string[0], "")]
        [InlineData(BlankMatching, new string[0], "A,B,C,D,E,F,G")]
        public void FuzzyAddressMatchesTheCleanedAddress(string rule, string[] lines, string duplicates)
        {
            Assert.Equal(duplicates, Duplicates(rule, lines));
        }

        /// <summary>
        /// The first rule names address2_line1, which no address field row maps, so the message
        /// names that entity and field. The second case leaves out the global configuration row.
        /// </summary>
        [Theory]
        [InlineData("""{ "$type": "FuzzyAddress", "BaseAddressLine1": "address2_line1" }""", null, "No address field configured for contact.address2_line1")]
        [InlineData(Strict, "vellavia_globaldedupeconfiguration", "No Global Dedupe Configuration record found")]
        public void FuzzyAddressRefusesWithoutItsConfiguration(string rule, string leaveOut, string error)
        {
            var ex = Assert.Throws<InvalidPluginExecutionException>(() => Duplicates(rule, new[] { "12 High Street", "LS6 2AB" }, leaveOut));
            Assert.Equal(error, ex.Message);
        }

        [Fact]
        public void AnAddressThePostcoderCannotFindIsAnError()
        {
            // An address that cleaning cannot resolve throws instead of just matching nothing, and
            // the message names the postcode.
            var ex = Assert.Throws<InvalidPluginExecutionException>(() => Duplicates(Strict, new[] { "99 High Street", "LS6 2AB" }));
            Assert.Equal("Address not found: no premise of LS6 2AB matches", ex.Message);
        }

        [Theory]
        [InlineData(true, "vellavia duplicare™ is not currently licensed. Please refer to the setup guide to complete your installation.")]
        [InlineData(false, "No address field configured for contact.address1_line1")]
        public void CheckForDuplicateRecordsReadsTheAddressFieldThenEndsAtTheLicenceRefusal(bool addressField, string error)
        {
            // The global configuration, the first record, is always removed. When addressField is
            // false, the address field row, now first, goes too. The error then names the missing
            // field instead of the refusal, so the address field is read before the licence check.
            var organisation = JObject.Parse(Organisation);
            var records = (JArray)organisation["records"];
            records.First.Remove();
            if (!addressField)
            {
                records.First.Remove();
            }
            // A realtime contact-to-contact FuzzyAddress rule with the same definition as Strict.
            records.Add(JObject.Parse("""
                { "logicalName": "vellavia_dedupeplusconfiguration", "attributes": { "vellavia_baseentitytype": "contact", "vellavia_matchingentitytype": "contact",
                  "vellavia_realtimeenabled": true, "vellavia_definition": "{ \"$type\": \"FuzzyAddress\", \"BaseAddressLine1\": \"address1_line1\" }", "statecode": { "option": 0 } } }
                """));
            organisation["plugin"] = "Vellavia.DuplicateDetectionPlus.DuplicateDetectionAction";
            organisation["message"] = "vellavia_CheckForDuplicateRecords";
            // An unsaved contact (empty id) whose only dirty field is the first address line.
            organisation["inputs"] = JObject.Parse("""{ "BaseEntityName": "contact", "BaseEntityId": "", "DirtyFields": "{\"address1_line1\":\"12 High Street\"}" }""");

            var result = Scenario.Run(organisation.ToString());

            Assert.Equal(error, result.Error);
            Assert.Empty(result.Changes.Updated);
        }

        /// <summary>An address from its elements, in the order organisation|sub-building|building name|building number|
        /// street|locality|postcode|DPS, a dependent street or locality written before its street or locality and a slash.</summary>
        static IPafAddress Address(string elements)
        {
            // Eight empty strings are appended so that every index up to 7 exists. For example,
            // "|||12|High Street|Leeds|LS6 2AB" has seven parts and gets a blank DPS.
            var values = elements.Split('|').Concat(Enumerable.Repeat("", 8)).ToArray();
            // A slash splits a dependent part from the main one. "Mill Court/High Street" gives
            // DependantThorofare Mill Court and Thorofare High Street, while plain "Leeds" gives a
            // blank DependantLocality and Locality Leeds.
            var streets = values[4].Split('/');
            var localities = values[5].Split('/');
            return new PafAddress
            {
                Organisation = values[0], SubBuildingName = values[1], BuildingName = values[2], BuildingNo = values[3],
                DependantThorofare = streets.Length > 1 ? streets[0] : "", Thorofare = streets.Last(),
                DependantLocality = localities.Length > 1 ? localities[0] : "", Locality = localities.Last(), Postcode = values[6], Dps = values[7]
            };
        }

        /// <summary>
        /// score is 100 for the same address once normalised, 95 where one relaxation was needed,
        /// 90 for a partial organisation or building-name/organisation cross match, and 0
        /// otherwise. used is the relaxation reported back, None when none was counted. The Relaxed
        /// organisation case scores 95 yet reports None.
        /// </summary>
        [Theory]
        // normalised: case, abbreviations, punctuation, junk words, the postcode's format
        [InlineData("", "|||12|High Street|Leeds|LS6 2AB", "|||12|HIGH ST.|LEEDS|ls62ab", 100, "None")]
        [InlineData("", "Acme Trading Ltd||Acme House|20|Mill Lane|Leeds|LS6 2CD", "The Acme Trading Company||ACME HOUSE|20|MILL LANE|LEEDS|LS6 2CD", 100, "None")]
        // another number, postcode, delivery point, or (where the localities are checked, or a postcode is missing) locality never matches
        [InlineData("All", "|||12|High Street|Leeds|LS6 2AB", "|||14|High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("All", "|||12|High Street|Leeds|LS6 2AB", "|||12|High Street|Leeds|LS6 2CD", 0, "None")]
        [InlineData("All", "|||12|High Street|Leeds|LS6 2AB|1A", "|||12|High Street|Leeds|LS6 2AB|1B", 0, "None")]
        [InlineData("All", "|||12|High Street|Leeds|LS6 2AB", "|||12|High Street|Bradford|LS6 2AB", 0, "None")]
        [InlineData("", "|||12|High Street|Leeds|LS6 2AB", "|||12|High Street|Bradford|LS6 2AB", 100, "None")]
        [InlineData("", "|||12|High Street|Headingley/Leeds|", "|||12|High Street|Leeds|LS6 2AB", 100, "None")]
        [InlineData("", "|||12|High Street|Bradford|", "|||12|High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("", "|||12|High Street|Leeds|LS6 2AB|1A", "|||12|High Street|Leeds||1A", 100, "None")]
        // the same delivery point of the same postcode needs no premise or street
        [InlineData("", "|||20|Mill Lane|Leeds|LS6 2CD|2A", "||Acme House|||Leeds|LS6 2CD|2A", 100, "None")]
        // each relaxation allowed, and then counted
        [InlineData("", "||12A||High Street|Leeds|LS6 2AB", "|||12|High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("AllowBlankNumberSuffixMatch", "||12A||High Street|Leeds|LS6 2AB", "|||12|High Street|Leeds|LS6 2AB", 95, "AllowBlankNumberSuffixMatch")]
        [InlineData("AllowBlankNumberSuffixMatch", "||12A||High Street|Leeds|LS6 2AB", "||12B||High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("", "|Flat 1||14|High Street|Leeds|LS6 2AB", "|||14|High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("AllowBlankSubBuildingMatch", "|Flat 1||14|High Street|Leeds|LS6 2AB", "|||14|High Street|Leeds|LS6 2AB", 95, "AllowBlankSubBuildingMatch")]
        [InlineData("AllowSubBuildingNumberCrossMatch", "|Unit 4|||Canal Road|Bradford|BD1 4XY", "|||4|Canal Road|Bradford|BD1 4XY", 95, "AllowSubBuildingNumberCrossMatch")]
        [InlineData("", "||||High Street|Leeds|LS6 2AB", "||||High Street|Leeds|LS6 2AB", 0, "None")]
        [InlineData("AllowAllBlankPremiseToMatch", "||||High Street|Leeds|LS6 2AB", "||||High Street|Leeds|LS6 2AB", 95, "AllowAllBlankPremiseToMatch")]
        [InlineData("AllowBlankPremiseMatch", "||||High Street|Leeds|LS6 2AB", "|||12|High Street|Leeds|LS6 2AB", 95, "AllowBlankPremiseMatch")]
        [InlineData("", "||Acme House||Mill Lane|Leeds|LS6 2CD", "|||20|Mill Lane|Leeds|LS6 2CD", 0, "None")]
        [InlineData("AllowPremiseCrossMismatching", "||Acme House||Mill Lane|Leeds|LS6 2CD", "|||20|Mill Lane|Leeds|LS6 2CD", 95, "AllowPremiseCrossMismatching")]
        [InlineData("AllowAllBlankThorofareToMatch", "|||12||Leeds|LS6 2AB", "|||12||Leeds|LS6 2AB", 95, "AllowAllBlankThorofareToMatch")]
        [InlineData("AllowBlankStreetMatch", "|||12||Leeds|LS6 2AB", "|||12|High Street|Leeds|LS6 2AB", 95, "AllowBlankStreetMatch")]
        [InlineData("", "|||12|Mill Court/High Street|Leeds|LS6 2AB", "|||12|Mill Court|Leeds|LS6 2AB", 0, "None")]
        [InlineData("AllowStreetCrossMismatching", "|||12|Mill Court/High Street|Leeds|LS6 2AB", "|||12|Mill Court|Leeds|LS6 2AB", 95, "AllowStreetCrossMismatching")]
        [InlineData("AllowAllBlankLocalityToMatch", "|||12|High Street||", "|||12|High Street||LS6 2AB", 95, "AllowAllBlankLocalityToMatch")]
        [InlineData("CheckLocalitiesMatch", "|||12|High Street||LS6 2AB", "|||12|High Street||LS6 2AB", 0, "None")]
        // organisations: a part of the other, blank on one side (relaxed), or the other's building name
        [InlineData("AllowPartialOrganisationMatch", "Acme|||20|Mill Lane|Leeds|LS6 2CD", "Acme Trading|||20|Mill Lane|Leeds|LS6 2CD", 90, "AllowPartialOrganisationMatch")]
        [InlineData("", "Acme|||20|Mill Lane|Leeds|LS6 2CD", "|||20|Mill Lane|Leeds|LS6 2CD", 0, "None")]
        [InlineData("Relaxed", "Acme|||20|Mill Lane|Leeds|LS6 2CD", "|||20|Mill Lane|Leeds|LS6 2CD", 95, "None")]
        [InlineData("AllowBuildingNameOrganisationCrossMatch", "Acme House|||20|Mill Lane|Leeds|LS6 2CD", "||Acme House|20|Mill Lane|Leeds|LS6 2CD", 90, "AllowBuildingNameOrganisationCrossMatch")]
        public void ScoreAddressesAllowsTheRelaxationsItIsGiven(string allowed, string address1, string address2, int score, string used)
        {
            // A new scorer for each case, so flags set in one case never reach another.
            var scorer = new PafAddressScorer();
            // allowed is split on ", ", so one case could name several options. An empty string
            // leaves the scorer at its defaults, under which Leeds against Bradford with the same
            // postcode still scores 100.
            foreach (var option in allowed.Split(", ", StringSplitOptions.RemoveEmptyEntries))
            {
                // All turns on every public bool property, CheckLocalitiesMatch among them, which
                // is why the Leeds/Bradford pair scores 0 under All. Any other word must be the
                // exact name of a bool property, because GetProperty returns null for an unknown
                // name and the SetValue call then fails.
                if (option == "Relaxed")
                    scorer.OrganisationMatchType = OrganisationMatchType.Relaxed;
                else if (option == "All")
                    typeof(PafAddressScorer).GetProperties().Where(p => p.PropertyType == typeof(bool)).ToList().ForEach(p => p.SetValue(scorer, true));
                else
                    typeof(PafAddressScorer).GetProperty(option).SetValue(scorer, true);
            }

            // ScoreAddresses returns the score and, through options, the relaxations it had to
            // use. The expected strings compare options by its ToString form.
            Assert.Equal(score, scorer.ScoreAddresses(Address(address1), Address(address2), out var options));
            Assert.Equal(used, options.ToString());
        }
    }
}
