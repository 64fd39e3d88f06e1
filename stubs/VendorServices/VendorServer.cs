// Stand-in for the vendor's web services (webservices.vendor.example), which can't be had here: one host on the
// loopback address 127.0.0.1 that serves each replaced service at its own path. Started by Program (`dotnet run
// --project stubs/VendorServices -- [port]`) or in-process by the tests; a run points a client at it through the
// client's WebServiceUrl setting.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
using Vellavia.DuplicateDetectionPlus.PostcoderWS;
using Vellavia.DuplicateDetectionPlus.UserAdminWS;
using Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionWS;

namespace VendorServices
{
    public sealed class VendorServer : IDisposable
    {
        readonly WebApplication app;

        /// <summary>The base address, http://127.0.0.1:port/.</summary>
        public string Url { get; }

        public BusinessInformationService BusinessInformation { get; }

        /// <summary>The value for the BusinessInformation client's setting.</summary>
        public string BusinessInformationUrl => Url + "businessinformation.asmx";

        public PostcoderService Postcoder { get; }

        /// <summary>The value for the Postcoder client's setting.</summary>
        public string PostcoderUrl => Url + "postcoder.asmx";

        public ValidateCrmConnectionService ValidateCrmConnection { get; }

        /// <summary>The value for the ValidateCrmConnection client's setting.</summary>
        public string ValidateCrmConnectionUrl => Url + "validatecrmconnection.asmx";

        public UserAdminService UserAdmin { get; }

        /// <summary>The value for the UserAdmin client's setting.</summary>
        public string UserAdminUrl => Url + "useradmin.asmx";

        /// <param name="port">0 takes a free port.</param>
        /// <param name="dataDirectory">Where the data files are; by default next to this assembly.</param>
        public VendorServer(int port = 0, string dataDirectory = null)
        {
            dataDirectory ??= Path.GetDirectoryName(typeof(VendorServer).Assembly.Location);
            BusinessInformation = new BusinessInformationService(Path.Combine(dataDirectory, "companies.json"));
            Postcoder = new PostcoderService(Path.Combine(dataDirectory, "addresses.json"));
            ValidateCrmConnection = new ValidateCrmConnectionService(Path.Combine(dataDirectory, "crmconnections.json"));
            UserAdmin = new UserAdminService(Path.Combine(dataDirectory, "users.json"));

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
            app = builder.Build();
            app.MapPost("/businessinformation.asmx", new SoapEndpoint(typeof(BusinessInformationSoap), BusinessInformation).Handle);
            app.MapPost("/postcoder.asmx", new SoapEndpoint(typeof(PostcoderSoap), Postcoder).Handle);
            app.MapPost("/validatecrmconnection.asmx", new SoapEndpoint(typeof(ValidateCrmConnectionSoap), ValidateCrmConnection).Handle);
            app.MapPost("/useradmin.asmx", new SoapEndpoint(typeof(UserAdminSoap), UserAdmin).Handle);
            app.MapGet("/imagereports/{number}/{key}", (string number, string key) =>
                BusinessInformation.GetDocument(number, key) is byte[] document ? Results.Bytes(document, "application/pdf") : Results.NotFound());
            app.Start();

            Url = app.Urls.Single() + "/";
            BusinessInformation.DocumentUrl = Url + "imagereports/";
        }

        public void WaitForShutdown() => app.WaitForShutdown();

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
