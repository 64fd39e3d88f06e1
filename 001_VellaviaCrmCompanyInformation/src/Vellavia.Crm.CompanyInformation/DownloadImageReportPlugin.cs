/*
 * On Update of an image report whose Target sets vellavia_download to true, asks the
 * BusinessInformation web service for the report using credentials from
 * BusinessInsightsConfiguration, downloads the file from the URL it returns and attaches it as a
 * note to the image report. Nothing happens when the ExcludeImageReports setting is on. The report
 * URL is stored only by writing it onto the Target entity.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Xrm.Sdk;

namespace Vellavia.Crm.CompanyInformation
{
    public class DownloadImageReportPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            // Extract the tracing service for use in debugging sandboxed plug-ins.
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);

            try
            {
                if (context.MessageName == "Update")
                {
                    if (context.InputParameters.Contains("Target") &&
                        context.InputParameters["Target"] is Entity)
                    {
                        // Building the configuration runs one query on every qualifying update,
                        // before the download flag is checked.
                        var config = new BusinessInsightsConfiguration(org);
                        if (config.ExcludeImageReports)
                            return;

                        var target = (Entity)context.InputParameters["Target"];
                        if (target.GetAttributeValue<bool>("vellavia_download"))
                        {
                            // The company lookup and image key are fetched because the Target
                            // holds only the changed fields.
                            var imageReport = org.Retrieve(target.LogicalName, target.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet("vellavia_companyid", "vellavia_imagekey"));

                            var company = imageReport.GetAttributeValue<EntityReference>("vellavia_companyid");
                            // Throws NullReferenceException if the image report has no company
                            // lookup.
                            var companyRecord = org.Retrieve(company.LogicalName, company.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet("vellavia_name", "vellavia_companynumber"));

                            var companyNumber = companyRecord.GetAttributeValue<string>("vellavia_companynumber");
                            var companyName = companyRecord.GetAttributeValue<string>("vellavia_name");
                            var imageKey = imageReport.GetAttributeValue<string>("vellavia_imagekey");

                            var bi = new BusinessInformationWS.BusinessInformation();
                            // Reading config.Username throws when a username is configured without
                            // a password.
                            var image = bi.GetImageReport(
                                config.Username,
                                config.Password,
                                companyNumber,
                                companyName,
                                imageKey,
                                new BusinessInformationWS.Option[] {
                                    new BusinessInformationWS.Option() { Name = "MaxLines", Value = "5" },
                                    new BusinessInformationWS.Option() { Name = "FixTownCounty", Value = "True" },
                                    new BusinessInformationWS.Option() { Name = "ApplicationName", Value = "MSCRM Plugin" }, // Track the usage of this plugin (Anonymous)
                                });

                            // A failed service status becomes an exception, which the catch below
                            // traces and rethrows.
                            if (!image.Status.Success)
                            {
                                throw new ApplicationException(image.Status.ErrorMessage);
                            }

                            // The URL is written only onto the Target; no separate Update is
                            // issued for it.
                            target.Attributes["vellavia_url"] = image.Url;

                            var request = WebRequest.Create(image.Url);
                            ((HttpWebRequest)request).KeepAlive = false;

                            using (var webResponse = request.GetResponse())
                            using (var imageStream = webResponse.GetResponseStream())
                            {
                                // When the length is known, the body is read in chunks of at most
                                // 1024 bytes: 2500 bytes takes reads of 1024, 1024 and 452.
                                var length = (int)webResponse.ContentLength;
                                var data = new byte[Math.Max(length, 0)];
                                int bytesRead = 0;
                                while (bytesRead < length)
                                {
                                    var n = imageStream.Read(data, bytesRead, Math.Min(length - bytesRead, 1024));
                                    bytesRead += n;
                                }
                                // An unknown length (-1) skips the loop, because 0 < -1 is false,
                                // and Math.Max leaves an empty array; the whole stream is then
                                // copied instead.
                                if (length < 0)
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        imageStream.CopyTo(ms);
                                        data = ms.ToArray();
                                    }
                                }
                                var annotation = new Entity("annotation");
                                annotation.Attributes["subject"] = "Report";
                                // The file name is always "report.pdf", while the MIME type comes
                                // from the response.
                                annotation.Attributes["filename"] = "report.pdf";
                                annotation.Attributes["mimetype"] = webResponse.ContentType;
                                // The note body holds the downloaded bytes as Base64.
                                annotation.Attributes["documentbody"] = Convert.ToBase64String(data);
                                annotation.Attributes["isdocument"] = true;
                                annotation.Attributes["objectid"] = imageReport.ToEntityReference();
                                annotation.Attributes["objecttypecode"] = imageReport.LogicalName;

                                org.Create(annotation);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tracingService.Trace(ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// Returns null or any string no longer than maxLength unchanged; "abcdef" with 4 gives
        /// "abcd".
        /// </summary>
        private static string MaxLength(string s, int maxLength)
        {
            if (s == null || s.Length < maxLength) { return s; }
            return s.Substring(0, maxLength);
        }
    }
}
