// Stand-in for the vendor's BusinessInformation SOAP service (webservices.vendor.example/businessinformation.asmx),
// which can't be had here: answers GetBusinessFinancials, GetAvailableImageReports and GetImageReport from the
// companies in its data file (companies.json), formats the addresses as the options ask, and hands out each image
// report's document (served by VendorServer at the URL GetImageReport returns).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
using Vellavia.Crm.CompanyInformation.LeadCaptureWS;

namespace VendorServices
{
    public class BusinessInformationService : BusinessInformationSoap
    {
        /// <summary>A company of the data file: its country (UK or IE), its report and its image reports.</summary>
        public class Company
        {
            public string Country { get; set; }
            public CompanyInformation Report { get; set; }
            public List<ImageReportDocument> ImageReports { get; set; } = new List<ImageReportDocument>();
        }

        public class ImageReportDocument : ImageReport
        {
            public string Document { get; set; }
        }

        public List<Company> Companies { get; }

        /// <summary>The address under which the image report documents are served.</summary>
        public string DocumentUrl { get; set; }

        public BusinessInformationService(string dataFile)
        {
            Companies = JsonConvert.DeserializeObject<List<Company>>(File.ReadAllText(dataFile));
        }

        public BusinessFinancialsOutput GetBusinessFinancials(string username, string password, string number, Option[] options)
        {
            var company = Find(username, password, number, options, out var status);
            if (company == null)
            {
                return new BusinessFinancialsOutput { Status = status };
            }

            // a copy, so that the formatted addresses stay out of the data
            var report = JsonConvert.DeserializeObject<CompanyInformation>(JsonConvert.SerializeObject(company.Report));
            var maxLines = int.Parse(GetOption(options, "MaxLines") ?? "6");
            var fixTownCounty = bool.Parse(GetOption(options, "FixTownCounty") ?? "False");
            var addresses = new[] { report.BaseInformation?.Address }
                .Concat(report.Directors?.Select(d => d.Address) ?? Enumerable.Empty<FormattedAddress>())
                .Concat(report.TradingAddresses?.Select(t => t.Address) ?? Enumerable.Empty<FormattedAddress>());
            foreach (var address in addresses.Where(a => a?.RawAddress != null))
            {
                address.Address = new Address { Lines = FormatLines(address.RawAddress, maxLines, fixTownCounty) };
            }
            return new BusinessFinancialsOutput { Status = status, Report = report };
        }

        public ImageReportListOutput GetAvailableImageReports(string username, string password, string number, Option[] options)
        {
            var company = Find(username, password, number, options, out var status);
            return new ImageReportListOutput
            {
                Status = status,
                Reports = company?.ImageReports.Select(r => new ImageReport { Identifier = r.Identifier, Name = r.Name, Description = r.Description, Date = r.Date }).ToArray()
            };
        }

        public ImageReportOutput GetImageReport(string username, string password, string number, string name, string key, Option[] options)
        {
            var company = Find(username, password, number, options, out var status);
            if (company != null && !company.ImageReports.Any(r => r.Identifier == key))
            {
                status = new Status { Success = false, ErrorMessage = "No image report '" + key + "' for company " + number };
            }
            return new ImageReportOutput
            {
                Status = status,
                Url = status.Success ? DocumentUrl + Uri.EscapeDataString(number) + "/" + Uri.EscapeDataString(key) : null
            };
        }

        /// <summary>The document of a company's image report, or null.</summary>
        public byte[] GetDocument(string number, string key)
        {
            var report = Companies.Where(c => c.Report.BaseInformation.Number == number).SelectMany(c => c.ImageReports).FirstOrDefault(r => r.Identifier == key);
            return report == null ? null : Encoding.UTF8.GetBytes(report.Document);
        }

        Company Find(string username, string password, string number, Option[] options, out Status status)
        {
            if (string.IsNullOrEmpty(username) || password == null)
            {
                status = new Status { Success = false, ErrorMessage = "Missing username or password" };
                return null;
            }

            var country = GetOption(options, "Country") ?? "UK";
            var company = Companies.FirstOrDefault(c => c.Country == country && string.Equals(c.Report.BaseInformation.Number, number?.Trim(), StringComparison.OrdinalIgnoreCase));
            status = company == null
                ? new Status { Success = false, ErrorMessage = "No company with number '" + number + "' in " + country }
                : new Status { Success = true };
            return company;
        }

        static string GetOption(Option[] options, string name) => options?.FirstOrDefault(o => o.Name == name)?.Value;

        /// <summary>
        /// MaxLines lines and the postcode; with FixTownCounty the post town and county take the last two of them.
        /// Lines beyond MaxLines are joined onto the last free one.
        /// </summary>
        static string[] FormatLines(RawPAFAddress raw, int maxLines, bool fixTownCounty)
        {
            var street = string.Join(" ", new[] { raw.BuildingNumber == 0 ? null : raw.BuildingNumber.ToString(), raw.ThoroughfareName, raw.ThoroughfareDesc }.Where(s => !string.IsNullOrEmpty(s)));
            var county = raw.PostalCounty ?? raw.TraditionalCounty;
            var lines = new[] { raw.Organisation, raw.Department, raw.SubBuildingName, raw.BuildingName, street, raw.DependentLocality }
                .Concat(fixTownCounty ? new string[0] : new[] { raw.Locality, county })
                .Where(s => !string.IsNullOrEmpty(s)).ToList();
            var free = fixTownCounty ? maxLines - 2 : maxLines;

            while (lines.Count > free)
            {
                lines[free - 1] += ", " + lines[free];
                lines.RemoveAt(free);
            }
            while (lines.Count < free)
            {
                lines.Add("");
            }
            if (fixTownCounty)
            {
                lines.Add(raw.Locality ?? "");
                lines.Add(county ?? "");
            }
            lines.Add(raw.Postcode ?? "");
            return lines.ToArray();
        }
    }
}
