/*
 * Checks that the RetrieveMultiple interception rewrites a contact query to fit the calling user's
 * consent configuration. RunQuery runs the plug-in at stage 20 with three contacts and a
 * vellavia_userconsentconfiguration record for the caller. It then takes the Query input back as a
 * QueryExpression, runs it against the same in-memory data and returns the sorted full names. The
 * tests change only the configuration fields, the extra records and whether the query is given as
 * queryExpression or as fetchXml.
 */
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace Vellavia.Tests.ConsentManager
{
    public class QueryInterceptionTests
    {
        /// <summary>
        /// The calling user. The configuration record's vellavia_user points at the same id, which
        /// ties that configuration to this caller.
        /// </summary>
        const string User = "00000000-0000-0000-0000-0000000000e1";

        /// <summary>
        /// config is spliced in as the first attributes of the configuration record, so it must be
        /// one or more JSON properties with no trailing comma. records goes ahead of the contacts,
        /// so it must end with a comma.
        /// </summary>
        static string[] RunQuery(string config, string fetchXml, string records = "", string queryKind = "queryExpression")
        {
            // c1 and c2 have status code 1. c3 has status code 888880000, the one these tests
            // expect to be filtered as erased.
            var result = Scenario.Run($$"""
                { "plugin": "Vellavia.ConsentManager.RetriveMultipleInterceptionPlugin", "message": "RetrieveMultiple", "stage": 20, "userId": "{{User}}",
                  "metadata": [ { "logicalName": "listmember", "attributes": { "listid": "Uniqueidentifier", "entityid": "Lookup", "listmemberid": "Uniqueidentifier" } } ],
                  "records": [ {{records}}
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "fullname": "Opted In", "statuscode": { "option": 1 } } },
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "fullname": "Never Asked", "statuscode": { "option": 1 } } },
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3", "attributes": { "fullname": "Erased", "statuscode": { "option": 888880000 } } },
                    { "logicalName": "vellavia_userconsentconfiguration", "attributes": { {{config}},
                      "vellavia_user": { "logicalName": "systemuser", "id": "{{User}}" } } } ],
                  "inputs": { "Query": { "{{queryKind}}": "{{fetchXml}}" } } }
                """);

            Assert.Null(result.Error);
            // The cast needs the Query input to be a QueryExpression after the plug-in runs, in
            // both the queryExpression case and the fetchXml case.
            var query = (QueryExpression)result.Inputs["Query"];
            // The column set is narrowed to fullname, so only the filters and links left in the
            // query decide which rows come back.
            query.ColumnSet = new ColumnSet("fullname");
            // Names are sorted so the assertions do not depend on the order in which the in-memory
            // store returns rows.
            return result.Context.GetOrganizationService().RetrieveMultiple(query).Entities
                .Select(e => e.GetAttributeValue<string>("fullname")).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ErasedRecordsAreFilteredOutOfContactQueries()
        {
            // With vellavia_filtererasedrecords set to 888880000, the contact whose status code is
            // 888880000 drops out and the two others remain.
            var names = RunQuery("\"vellavia_filtererasedrecords\": { \"option\": 888880000 }",
                "<fetch><entity name='contact'><attribute name='fullname' /></entity></fetch>");

            Assert.Equal(new[] { "Never Asked", "Opted In" }, names);
        }

        [Fact]
        public void AQueryIsLeftAloneWithoutAFilteringConfiguration()
        {
            // The other option value, 888880001, leaves the query unfiltered, so all three
            // contacts come back.
            var names = RunQuery("\"vellavia_filtererasedrecords\": { \"option\": 888880001 }",
                "<fetch><entity name='contact'><attribute name='fullname' /></entity></fetch>");

            Assert.Equal(3, names.Length);
        }

        // Two marketing lists: one whose processing grounds need consent, one whose grounds don't.
        // A list that needs consent makes the query legal only for the opted-in, whichever list comes last;
        // a FetchXML query is converted by the plug-in itself.
        [Theory]
        [InlineData("888880000", "888880001", new[] { "Opted In" }, "queryExpression")]
        [InlineData("888880001", "888880000", new[] { "Opted In" }, "queryExpression")]
        [InlineData("888880001", "888880001", new[] { "Erased", "Never Asked", "Opted In" }, "queryExpression")]
        [InlineData("888880001", "888880000", new[] { "Opted In" }, "fetchXml")]
        public void MarketingListQueriesKeepTheContactsTheListsGroundsAllow(string firstGrounds, string secondGrounds, string[] expected, string queryKind)
        {
            // Only c1 has an opt-in, and it is to the Newsletter consentable. List a1 uses grounds
            // f1, which names Newsletter as required, and holds c1 and c2. List a2 uses grounds
            // f2, which names nothing, and holds c3. Every record ends with a comma, as RunQuery
            // needs.
            var records = $$"""
                { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "vellavia_name": "Newsletter" } },
                { "logicalName": "vellavia_optinout", "attributes": { "vellavia_optin": true,
                  "vellavia_contactid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" },
                  "vellavia_consentableid": { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b1" } } },
                { "logicalName": "vellavia_dataprocessinggrounds", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": {
                  "vellavia_processinggrounds": { "option": {{firstGrounds}} },
                  "vellavia_requiredconsentable": { "logicalName": "vellavia_consentable", "id": "00000000-0000-0000-0000-0000000000b1" } } },
                { "logicalName": "vellavia_dataprocessinggrounds", "id": "00000000-0000-0000-0000-0000000000f2", "attributes": {
                  "vellavia_processinggrounds": { "option": {{secondGrounds}} } } },
                { "logicalName": "list", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": {
                  "vellavia_dataprocessinggrounds": { "logicalName": "vellavia_dataprocessinggrounds", "id": "00000000-0000-0000-0000-0000000000f1" } } },
                { "logicalName": "list", "id": "00000000-0000-0000-0000-0000000000a2", "attributes": {
                  "vellavia_dataprocessinggrounds": { "logicalName": "vellavia_dataprocessinggrounds", "id": "00000000-0000-0000-0000-0000000000f2" } } },
                { "logicalName": "listmember", "attributes": { "listid": { "logicalName": "list", "id": "00000000-0000-0000-0000-0000000000a1" },
                  "entityid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1" } } },
                { "logicalName": "listmember", "attributes": { "listid": { "logicalName": "list", "id": "00000000-0000-0000-0000-0000000000a1" },
                  "entityid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2" } } },
                { "logicalName": "listmember", "attributes": { "listid": { "logicalName": "list", "id": "00000000-0000-0000-0000-0000000000a2" },
                  "entityid": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3" } } },
                """;

            // The query joins contact to listmember on either list id. distinct returns a contact
            // once, however many matching list members it has.
            var names = RunQuery("\"vellavia_filtermarketinglists\": { \"option\": 888880000 }",
                "<fetch distinct='true'><entity name='contact'><attribute name='fullname' />"
                + "<link-entity name='listmember' from='entityid' to='contactid'><filter type='or'>"
                + "<condition attribute='listid' operator='eq' value='00000000-0000-0000-0000-0000000000a1' />"
                + "<condition attribute='listid' operator='eq' value='00000000-0000-0000-0000-0000000000a2' />"
                + "</filter></link-entity></entity></fetch>", records, queryKind);

            // In every row where either grounds record holds 888880000, only c1 remains. That
            // includes the row where 888880000 is on f2, which names no consentable and whose list
            // holds only c3. Only with both grounds at 888880001 do all three contacts come back,
            // the erased one included.
            Assert.Equal(expected, names);
        }
    }
}
