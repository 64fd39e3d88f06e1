using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // Downloading a report needs the BusinessInformation service; with image reports excluded nothing is asked of it.
    public class DownloadImageReportPluginTests
    {
        [Fact]
        public void DownloadsNothingWhenImageReportsAreExcluded()
        {
            var result = Scenario.Run("""
                { "plugin": "Vellavia.Crm.CompanyInformation.DownloadImageReportPlugin", "message": "Update",
                  "records": [ { "logicalName": "vellavia_companyinformationconfiguration", "attributes": { "vellavia_name": "ExcludeImageReports", "vellavia_value": "1" } } ],
                  "inputs": { "Target": { "logicalName": "vellavia_imagereport", "id": "00000000-0000-0000-0000-0000000000e1", "attributes": { "vellavia_download": true } } } }
                """);

            Assert.Null(result.Error);
            Assert.Empty(result.Changes.Created);
        }
    }
}
