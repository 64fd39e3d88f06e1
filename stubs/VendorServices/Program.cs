// Stand-in for the vendor's web services (webservices.vendor.example): `dotnet run --project stubs/VendorServices --
// [port]` serves them on 127.0.0.1 (a free port unless one is given), prints each service's URL and runs until Ctrl+C.
using System;

namespace VendorServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new VendorServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("Vellavia_Crm_CompanyInformation_BusinessInformationWS_BusinessInformation " + server.BusinessInformationUrl);
                Console.WriteLine("Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder " + server.PostcoderUrl);
                Console.WriteLine("Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection " + server.ValidateCrmConnectionUrl);
                Console.WriteLine("Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin " + server.UserAdminUrl);
                server.WaitForShutdown();
            }
        }
    }
}
