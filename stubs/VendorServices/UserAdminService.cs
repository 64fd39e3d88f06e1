// Stand-in for the vendor's UserAdmin SOAP service (webservices.vendor.example/useradmin.asmx), which can't be had here:
// GetAjaxKey signs a user of the vendor's website in, checking the username and password against the accounts of its
// data file (users.json), and answers a failed status for any other.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vellavia.DuplicateDetectionPlus.UserAdminWS;

namespace VendorServices
{
    public class UserAdminService : UserAdminSoap
    {
        /// <summary>An account of the vendor's website.</summary>
        public class User
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        public List<User> Users { get; }

        public UserAdminService(string dataFile)
        {
            Users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(dataFile));
        }

        public AjaxKeyOutput GetAjaxKey(string username, string password) => new AjaxKeyOutput
        {
            Status = Users.Any(u => u.Username == username && u.Password == password)
                ? new Status { Success = true }
                : new Status { Success = false, ErrorMessage = "Invalid username or password" }
        };
    }
}
