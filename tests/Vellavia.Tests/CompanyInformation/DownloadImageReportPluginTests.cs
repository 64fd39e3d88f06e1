/*
 * Runs DownloadImageReportPlugin over a JSON scenario in which image report e1 of company 01234567
 * is marked for download. Run splices in the fixture's settings, the test's extra records and the
 * report key, and the tests check the created note, the stored URL and the error.
 */
using System;
using System.Text;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // Setting vellavia_download on an image report asks the BusinessInformation service (the replacement in
    // stubs/VendorServices) for the document's URL, downloads it and keeps it as a note on the report.
    [Collection("VendorServices")]
    public class DownloadImageReportPluginTests
    {
        const string Download = """
            { "plugin": "Vellavia.Crm.CompanyInformation.DownloadImageReportPlugin", "message": "Update", SETTINGS,
              "records": [ RECORDS
                { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1", "attributes": { "vellavia_name": "Acme Widgets Limited", "vellavia_companynumber": "01234567" } },
                { "logicalName": "vellavia_imagereport", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "vellavia_imagekey": "KEY",
                  "vellavia_companyid": { "logicalName": "vellavia_company", "id": "00000000-0000-0000-0000-0000000000a1" } } } ],
              "inputs": { "Target": { "logicalName": "vellavia_imagereport", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "vellavia_download": true } } } }
            """;

        const string ApiKey = """{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "ServerAjaxAPIKey", "vellavia_value": "key" } },""";

        readonly VendorServicesFixture fixture;

        public DownloadImageReportPluginTests(VendorServicesFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The default key is one the service knows for company 01234567;
        /// FailsOnAReportTheServiceDoesNotKnow passes a different key.
        /// </summary>
        CrmHost.HostResult Run(string records, string key = "AA-01234567-2024") =>
            Scenario.Run(Download.Replace("SETTINGS", fixture.Settings).Replace("RECORDS", records).Replace("KEY", key));

        [Fact]
        public void DownloadsTheReportIntoANote()
        {
            var result = Run(ApiKey);

            Assert.Null(result.Error);
            // The URL joins the server's base address, "imagereports/", the company number and the
            // key, which is the route on which VendorServer serves the PDF.
            Assert.Equal(fixture.Server.Url + "imagereports/01234567/AA-01234567-2024", ((Entity)result.Target)["vellavia_url"]);
            var note = Assert.Single(result.Changes.Created);
            Assert.Equal(("annotation", "application/pdf", "report.pdf", true), (note.LogicalName, note["mimetype"], note["filename"], note["isdocument"]));
            // The note body is Base64; once decoded, it starts with the PDF signature %PDF.
            Assert.StartsWith("%PDF", Encoding.UTF8.GetString(Convert.FromBase64String(note.GetAttributeValue<string>("documentbody"))));
            Assert.Equal(new Guid("00000000-0000-0000-0000-0000000000e1"), note.GetAttributeValue<EntityReference>("objectid").Id);
        }

        [Fact]
        public void DownloadsNothingWhenImageReportsAreExcluded()
        {
            // With ExcludeImageReports set to 1, nothing is created and no error is raised, even
            // though the scenario has no API key record.
            var result = Run("""{ "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "ExcludeImageReports", "vellavia_value": "1" } },""");

            Assert.Null(result.Error);
            Assert.Empty(result.Changes.Created);
        }

        [Fact]
        public void FailsOnAReportTheServiceDoesNotKnow()
        {
            // The error holds the exception type followed by its message, which names the key and
            // the company number.
            Assert.Equal("System.ApplicationException: No image report 'XX-0' for company 01234567", Run(ApiKey, "XX-0").Error);
        }
    }
}
