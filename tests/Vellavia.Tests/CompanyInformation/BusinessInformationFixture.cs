using System;
using VendorServices;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    /// <summary>
    /// The BusinessInformation replacement (stubs/VendorServices) on a free loopback port, started once for the tests of
    /// the collection and stopped after them; a scenario points the client at it with the "settings" key.
    /// </summary>
    public sealed class BusinessInformationFixture : IDisposable
    {
        public VendorServer Server { get; } = new VendorServer();

        public string Settings => "\"settings\": { \"Vellavia_Crm_CompanyInformation_BusinessInformationWS_BusinessInformation\": \"" + Server.BusinessInformationUrl + "\" }";

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("BusinessInformation")]
    public class BusinessInformationCollection : ICollectionFixture<BusinessInformationFixture>
    {
    }
}
