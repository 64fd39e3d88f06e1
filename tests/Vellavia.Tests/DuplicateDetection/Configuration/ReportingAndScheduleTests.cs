/*
 * Checks three duplicate-detection plug-ins: the handler that runs on PublishAll, the plug-in that
 * reports duplicates and merges, and the plug-in that works out a batch job schedule's next run
 * time. Each test describes the message, the stored records, the metadata and the shared variables
 * as JSON for Scenario.Run, then reads the created, updated and deleted records or the store left
 * behind. The reporting test and the schedule tests each fill one JSON template by replacing
 * upper-case placeholders.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Configuration
{
    /// <summary>Duplicate reporting (the published duplicate rules, their recording steps, the reports of duplicates
    /// and merges) and the next run time of a batch job schedule.</summary>
    public class ReportingAndScheduleTests
    {
        // after all customizations are published (the handler clears "publish all required")
        [Fact]
        public void DuplicateReportingConfigHandlerPublishesTheRulesAndSyncsTheirRecordingSteps()
        {
            // The store holds a DuplicateReportingPlugin type, Create and Update messages with
            // contact filters for both, and a lead filter for Create. It also holds an existing
            // step on the lead filter and one unpublished contact-to-contact rule (state 0, status
            // 0) that matches on vellavia_duplicatedetectedid.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.DuplicateReportingConfigHandler", "message": "PublishAll", "records": [
                  { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000001", "attributes": { "typename": "Vellavia.DuplicateDetectionPlus.DuplicateReportingPlugin" } },
                  { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000011", "attributes": { "name": "Create" } },
                  { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000012", "attributes": { "name": "Update" } },
                  { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000021", "attributes": { "primaryobjecttypecode": "contact", "sdkmessageid": { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000011" } } },
                  { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000022", "attributes": { "primaryobjecttypecode": "contact", "sdkmessageid": { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000012" } } },
                  { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000023", "attributes": { "primaryobjecttypecode": "lead", "sdkmessageid": { "logicalName": "sdkmessage", "id": "00000000-0000-0000-0000-000000000011" } } },
                  { "logicalName": "sdkmessageprocessingstep", "id": "00000000-0000-0000-0000-000000000031", "attributes": { "name": "Record duplicate lead creation",
                    "plugintypeid": { "logicalName": "plugintype", "id": "00000000-0000-0000-0000-000000000001" }, "sdkmessagefilterid": { "logicalName": "sdkmessagefilter", "id": "00000000-0000-0000-0000-000000000023" } } },
                  { "logicalName": "duplicaterule", "id": "00000000-0000-0000-0000-000000000041", "attributes": { "name": "Vellavia DuplicateDetectionPlus contact to contact DeDupe rule",
                    "baseentityname": "contact", "matchingentityname": "contact", "statecode": { "option": 0 }, "statuscode": { "option": 0 } } },
                  { "logicalName": "duplicaterulecondition", "attributes": { "baseattributename": "vellavia_duplicatedetectedid", "matchingattributename": "vellavia_duplicatedetectedid",
                    "regardingobjectid": { "logicalName": "duplicaterule", "id": "00000000-0000-0000-0000-000000000041" } } } ] }
                """);

            Assert.Null(result.Error);
            // The rule ends with status code 2, the published status of a duplicate rule.
            Assert.Equal(2, result.Context.CreateQuery("duplicaterule").Single().GetAttributeValue<OptionSetValue>("statuscode").Value);
            // a creation step and an update step filtered on the rule's attributes, each in the unmanaged solution; the lead's step goes
            var steps = result.Changes.Created.Where(e => e.LogicalName == "sdkmessageprocessingstep").ToList();
            // Step names come from the rule's entity and the message, creation first and then
            // updating.
            Assert.Equal(new[] { "Record duplicate contact creation", "Record duplicate contact updating" }, steps.Select(s => s.GetAttributeValue<string>("name")));
            // Only the second step, the update step, carries filtering attributes, taken from the
            // rule condition's attribute.
            Assert.Equal("vellavia_duplicatedetectedid", steps[1].GetAttributeValue<string>("filteringattributes"));
            // Each created step becomes a solution component, in the same order, and no other
            // component exists afterwards.
            Assert.Equal(steps.Select(s => s.Id), result.Context.CreateQuery("solutioncomponent").Select(c => c.GetAttributeValue<Guid>("objectid")));
            // The lead step that was there before is the only record deleted.
            Assert.Equal("00000000-0000-0000-0000-000000000031", Assert.Single(result.Changes.Deleted).Id.ToString());
            // No global configuration record is seeded, yet exactly one exists afterwards, and its
            // vellavia_publishallrequired is false.
            Assert.False(result.Context.CreateQuery("vellavia_globaldedupeconfiguration").Single().GetAttributeValue<bool>("vellavia_publishallrequired"));
        }

        /// <summary>
        /// The stored contact whose id replaces CONTACT in the inputs and the records. Its id ends
        /// in c1.
        /// </summary>
        const string Contact = "00000000-0000-0000-0000-0000000000c1";

        [Theory]
        // a new contact with the detected id of another: reported as a duplicate
        [InlineData("Create", 1, """{ "Target": { "logicalName": "contact", "attributes": { "vellavia_duplicatedetectedid": "D1" } } }""", "", "c9 merged=False")]
        // an update of other fields of a contact whose stored detected id is another's
        [InlineData("Update", 1, """{ "Target": { "logicalName": "contact", "id": "CONTACT", "attributes": { "lastname": "Smith" } } }""", "", "c1 merged=False")]
        [InlineData("Update", 1, """{ "Target": { "logicalName": "contact", "id": "CONTACT", "attributes": { "vellavia_duplicatedetectedid": "D1", "modifiedon": { "dateTime": "2020-01-31T00:00:00Z" } } } }""", "", "")]
        [InlineData("Update", 2, """{ "Target": { "logicalName": "contact", "id": "CONTACT", "attributes": { "lastname": "Smith" } } }""", "", "")]
        [InlineData("Merge", 1, """{ "Target": { "logicalName": "contact", "id": "CONTACT" }, "SubordinateId": { "guid": "00000000-0000-0000-0000-0000000000c2" }, "PerformParentingChecks": false }""", "", "c2 merged=True")]
        [InlineData("vellavia_MultiRecordMerge", 2, """{ "JsonString": "{ \"LogicalName\": \"contact\", \"RecordId\": \"CONTACT\", \"SubordinateIds\": [ \"00000000-0000-0000-0000-0000000000c2\", \"00000000-0000-0000-0000-0000000000c3\" ] }" }""", "", "c2 merged=True; c3 merged=True")]
        // the quick merge hands its subordinates over in a shared variable
        [InlineData("vellavia_MultiRecordMerge", 2, """{ "JsonString": "{ \"LogicalName\": \"contact\", \"RecordId\": \"CONTACT\" }" }""", "00000000-0000-0000-0000-0000000000c3", "c3 merged=True")]
        public void DuplicateReportingPluginReportsDuplicatesAndMerges(string message, int depth, string inputs, string quickMergeSubordinates, string reports)
        {
            // c1 and c2 have detected id D1, differing only in case, and c3's is empty. The one
            // active, published rule uses operator 0 on that field and ignores blank values. c9 is
            // given as the id output, and QuickMergeSubordinates is always present, empty unless
            // the row supplies ids.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.DuplicateReportingPlugin", "message": "MESSAGE", "depth": DEPTH, "primaryEntity": "contact", "inputs": INPUTS,
                  "outputs": { "id": { "guid": "00000000-0000-0000-0000-0000000000c9" } }, "sharedVariables": { "QuickMergeSubordinates": "SUBORDINATES" },
                  "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "attributes": { "contactid": "Uniqueidentifier", "lastname": "String", "vellavia_duplicatedetectedid": "String" } } ],
                  "records": [ { "logicalName": "contact", "id": "CONTACT", "attributes": { "vellavia_duplicatedetectedid": "D1" } },
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c2", "attributes": { "vellavia_duplicatedetectedid": "d1" } },
                    { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c3", "attributes": { "vellavia_duplicatedetectedid": "" } },
                    { "logicalName": "duplicaterule", "id": "00000000-0000-0000-0000-000000000041", "attributes": { "baseentityname": "contact", "matchingentityname": "contact",
                      "statecode": { "option": 1 }, "statuscode": { "option": 2 } } },
                    { "logicalName": "duplicaterulecondition", "attributes": { "baseattributename": "vellavia_duplicatedetectedid", "matchingattributename": "vellavia_duplicatedetectedid",
                      "operatorcode": { "option": 0 }, "ignoreblankvalues": true, "regardingobjectid": { "logicalName": "duplicaterule", "id": "00000000-0000-0000-0000-000000000041" } } } ] }
                """.Replace("MESSAGE", message).Replace("DEPTH", depth.ToString()).Replace("INPUTS", inputs).Replace("SUBORDINATES", quickMergeSubordinates).Replace("CONTACT", Contact));

            Assert.Null(result.Error);
            // Each report is reduced to the last two characters of vellavia_recordid and its
            // merged flag. As traced through the rows: a create at depth 1 reports the output id
            // c9, and an update at depth 1 reports its target. An update that sets the detected id
            // with modifiedon, or any update at depth 2, reports nothing. Merges report each
            // subordinate as merged, including c3 with its blank id, even at depth 2, where
            // updates are ignored.
            Assert.Equal(reports, string.Join("; ", result.Changes.Created.Select(r => r.GetAttributeValue<string>("vellavia_recordid")[^2..] + " merged=" + r.GetAttributeValue<bool>("vellavia_merged"))));
            // Each report is a vellavia_duplicatereport record whose target type is contact.
            Assert.All(result.Changes.Created, r => Assert.Equal(("vellavia_duplicatereport", "contact"), (r.LogicalName, r.GetAttributeValue<string>("vellavia_targettype"))));
        }

        [Theory]
        [InlineData(888880000, 888880000, 888880001, 0)] // hourly at quarter past
        [InlineData(888880001, 888880009, 888880002, 0)] // daily at 09:30
        [InlineData(888880002, 888880009, 888880002, 0)] // weekly on Wednesday (day 888880002) at 09:30
        [InlineData(888880003, 888880023, 888880003, 31)] // monthly on the 31st, or the month's last day, at 23:45
        public void CalculateBatchNextRunTimeSetsTheNextRunAfterNow(int frequency, int hour, int minute, int date)
        {
            // Reading the clock before and after the run lets the computed time be checked against
            // a window, since it depends on the current time.
            var before = DateTime.UtcNow;
            var result = RunSchedule(frequency, hour, minute, date);
            var after = DateTime.UtcNow;

            Assert.Null(result.Error);
            var next = Assert.Single(result.Changes.Updated).GetAttributeValue<DateTime>("vellavia_nextruntime");
            // The upper bound is one period after the run: an hour, a day or a week, and for
            // monthly, one month plus three days.
            Assert.InRange(next, before, frequency switch
            {
                888880000 => after.AddHours(1),
                888880001 => after.AddDays(1),
                888880002 => after.AddDays(7),
                _ => after.AddMonths(1).AddDays(3)
            });
            // Hour and minute are offsets from 888880000, with minutes in steps of 15, so hour
            // 888880009 and minute 888880002 give 09:30. The hourly row compares its hour with
            // itself and so checks only the minute, 15.
            Assert.Equal((frequency == 888880000 ? next.Hour : hour - 888880000, (minute - 888880000) * 15), (next.Hour, next.Minute));
            // The template always sets the day option to 888880002, and only the weekly row is
            // expected to fall on a Wednesday.
            if (frequency == 888880002)
            {
                Assert.Equal(DayOfWeek.Wednesday, next.DayOfWeek);
            }
            if (frequency == 888880003)
            {
                // A monthly date of 31 gives the 31st, or the month's last day in shorter months,
                // such as 30 in April or 28 or 29 in February.
                Assert.Equal(Math.Min(date, DateTime.DaysInMonth(next.Year, next.Month)), next.Day);
            }
        }

        [Fact]
        public void CalculateBatchNextRunTimeRefusesAMonthlyScheduleOnDayZero()
        {
            // Date 0 on a monthly schedule ends in an ArgumentOutOfRangeException, which the
            // result reports as an Exception error, and the schedule is not updated.
            var result = RunSchedule(888880003, 888880009, 888880000, 0);

            Assert.StartsWith("Exception: System.ArgumentOutOfRangeException", result.Error);
            Assert.Empty(result.Changes.Updated);
        }

        /// <summary>
        /// The target carries only the schedule's id, so frequency, time, day and date reach the
        /// plug-in only through the stored schedule record of the same id.
        /// </summary>
        static CrmHost.HostResult RunSchedule(int frequency, int hour, int minute, int date) => Scenario.Run("""
            { "plugin": "Vellavia.DuplicateDetectionPlus.CalculateBatchNextRunTimePlugin", "message": "Update",
              "inputs": { "Target": { "logicalName": "vellavia_dedupejobschedule", "id": "00000000-0000-0000-0000-0000000000f1" } },
              "records": [ { "logicalName": "vellavia_dedupejobschedule", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": { "vellavia_name": "Schedule",
                "vellavia_frequency": { "option": FREQUENCY }, "vellavia_scheduletimehour": { "option": HOUR }, "vellavia_scheduletimeminute": { "option": MINUTE },
                "vellavia_scheduletimeday": { "option": 888880002 }, "vellavia_scheduletimedate": DATE } } ] }
            """.Replace("FREQUENCY", frequency.ToString()).Replace("HOUR", hour.ToString()).Replace("MINUTE", minute.ToString()).Replace("DATE", date.ToString()));
    }
}
