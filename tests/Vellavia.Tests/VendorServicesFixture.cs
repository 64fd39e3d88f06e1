using System;
using CrmHost;
using VendorServices;
using Xunit;

namespace Vellavia.Tests
{
    /// <summary>
    /// The vendor's services' replacement (stubs/VendorServices) on a free loopback port, started once for the tests of
    /// the collection and stopped after them. The Postcoder, ValidateCrmConnection and UserAdmin clients' settings point
    /// at it for the rest of the process; a scenario points the BusinessInformation client at it with the "settings" key.
    /// </summary>
    public sealed class VendorServicesFixture : IDisposable
    {
        public VendorServer Server { get; } = new VendorServer();

        /// <summary>
        /// This is a single JSON property with no braces around it, to be spliced into a scenario
        /// object. The URL is inserted unescaped.
        /// </summary>
        public string Settings => "\"settings\": { \"Vellavia_Crm_CompanyInformation_BusinessInformationWS_BusinessInformation\": \"" + Server.BusinessInformationUrl + "\" }";

        /// <summary>
        /// These settings apply to the whole process. Dispose stops the server but leaves them in
        /// place.
        /// </summary>
        public VendorServicesFixture()
        {
            Host.SetSetting("Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder", Server.PostcoderUrl);
            Host.SetSetting("Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection", Server.ValidateCrmConnectionUrl);
            Host.SetSetting("Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin", Server.UserAdminUrl);
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("VendorServices")]
    public class VendorServicesCollection : ICollectionFixture<VendorServicesFixture>
    {
    }
}
