// Stand-in for the vendor's ValidateCrmConnection SOAP service (webservices.vendor.example/validatecrmconnection.asmx),
// which can't be had here. AuthenticateCrmConnection is the vendor's licence server: it always refuses, so no licence
// is ever granted. ValidateConnection and PostBatchAction, the vendor's sign-in and batch services, answer from the CRM
// connections saved on the vendor's website, its data file crmconnections.json: an organisation with saved connection
// details is accepted (with a verification token, for ValidateConnection), any other refused with the service's
// message. isCreate, the message and the record of a batch action change nothing in the answer and are not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionWS;

namespace VendorServices
{
    public class ValidateCrmConnectionService : ValidateCrmConnectionSoap
    {
        /// <summary>A CRM connection saved on the vendor's website.</summary>
        public class Connection
        {
            public string OrganizationId { get; set; }
        }

        public List<Connection> Connections { get; }

        public ValidateCrmConnectionService(string dataFile)
        {
            Connections = JsonConvert.DeserializeObject<List<Connection>>(File.ReadAllText(dataFile));
        }

        public AuthenticationResult AuthenticateCrmConnection(string organizationId) => new AuthenticationResult
        {
            Status = new Status { Success = false, ErrorMessage = "No licence for organisation " + organizationId }
        };

        public Status ValidateConnection(string organizationId, string token, bool isCreate) =>
            string.IsNullOrEmpty(token) ? new Status { Success = false, ErrorMessage = "No verification token" } : Find(organizationId);

        public Status PostBatchAction(string organizationId, string messageName, string entityName, string entityId) => Find(organizationId);

        Status Find(string organizationId) => Connections.Any(c => string.Equals(c.OrganizationId, organizationId, StringComparison.OrdinalIgnoreCase))
            ? new Status { Success = true }
            : new Status { Success = false, ErrorMessage = "No CRM connection is saved for organisation " + organizationId };
    }
}
