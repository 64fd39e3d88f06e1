// Stand-in for the vendor's Postcoder SOAP service (webservices.vendor.example/postcoder.asmx), which can't be had here:
// CleanAddress finds the address in its data file (addresses.json) by the postcode written in the lines and the premise
// (sub-building, building name, building number) written in them, and answers it as a PAF address; an address it can't
// find gets a failed status. The options (lines, country detection) change nothing in the answer and are not read.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Vellavia.DuplicateDetectionPlus.PostcoderWS;

namespace VendorServices
{
    public class PostcoderService : PostcoderSoap
    {
        static readonly Regex PostcodeRegex = new Regex(@"\b[A-Z]{1,2}[0-9][A-Z0-9]? ?[0-9][A-Z]{2}\b");

        public List<RawPAFAddress> Addresses { get; }

        public PostcoderService(string dataFile)
        {
            Addresses = JsonConvert.DeserializeObject<List<RawPAFAddress>>(File.ReadAllText(dataFile));
        }

        public CleanAddressOutput CleanAddress(string username, string password, Address address, Option[] options)
        {
            if (string.IsNullOrEmpty(username) || password == null)
            {
                return Failed("Missing username or password");
            }

            var text = Words(string.Join(" ", address?.Lines ?? new string[0]));
            var postcode = PostcodeRegex.Match(text);
            if (!postcode.Success)
            {
                return Failed("No postcode found in the address");
            }

            // the address of that postcode whose premise is written in full, the one with the most premise elements first
            text = text.Remove(postcode.Index, postcode.Length);
            var found = Addresses
                .Where(a => a.Postcode.Replace(" ", "") == postcode.Value.Replace(" ", ""))
                .Select(a => (Address: a, Premise: new[] { a.SubBuildingName, a.BuildingName, a.BuildingNumber == 0 ? null : a.BuildingNumber.ToString() }.Where(p => !string.IsNullOrEmpty(p)).ToArray()))
                .Where(a => a.Premise.Length > 0 && a.Premise.All(p => text.Contains(Words(p))))
                .OrderByDescending(a => a.Premise.Length)
                .Select(a => a.Address)
                .FirstOrDefault();
            return found == null
                ? Failed("Address not found: no premise of " + postcode.Value + " matches")
                : new CleanAddressOutput { Status = new Status { Success = true }, Result = new FormattedAddress { RawAddress = found } };
        }

        /// <summary>Upper case words between single spaces, one before and one after.</summary>
        static string Words(string text) => " " + Regex.Replace(text.ToUpperInvariant(), "[^A-Z0-9]+", " ").Trim() + " ";

        static CleanAddressOutput Failed(string message) => new CleanAddressOutput { Status = new Status { Success = false, ErrorMessage = message } };
    }
}
