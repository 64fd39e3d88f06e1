/*
 * Request and response shapes for an address cleansing call. A CleanseAddressRequest carries
 * credentials, a company value, address lines and a string options map. The response inherits a
 * Status with a success flag, error text and remaining credits. It adds a match level, a country
 * name and a result that holds formatted lines plus a raw field-by-field breakdown with a grid and
 * latitude/longitude position.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.Models.StandardizeModels
{
    public class BaseResponse
    {
        public Status Status { get; set; }
    }

    /// <summary>
    /// Same three members as Data8Response, so both kinds of reply can be checked for success and
    /// credits the same way.
    /// </summary>
    public class Status
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public float CreditsRemaining { get; set; }
    }

    /// <summary>
    /// With no JsonProperty attributes, Newtonsoft writes names as declared, so these lowercase
    /// property names become the JSON keys.
    /// </summary>
    public class CleanseAddressRequest
    {
        public CleanseAddressRequest()
        {
            options = new Dictionary<string, string>();
            address = new CleanseAddressRequestAddress();
        }

        public string username { get; set; }
        public string password { get; set; }
        public string company { get; set; }
        public CleanseAddressRequestAddress address { get; set; }
        public Dictionary<string, string> options { get; set; }
    }

    public class CleanseAddressRequestAddress
    {
        public CleanseAddressRequestAddress()
        {
            // Starts as an empty array rather than null, so a request with no lines serialises as
            // an empty list.
            Lines = new string[] { };
        }

        public string[] Lines { get; set; }
    }

    /// <summary>
    /// Inherits Status from BaseResponse, so callers check Status.Success before reading Result.
    /// </summary>
    public class CleanseAddressResponse : BaseResponse
    {
        public FormattedAddress Result { get; set; }
        public string MatchLevel { get; set; }
        public string CountryName { get; set; }
    }

    public class FormattedAddress
    {
        public Address Address { get; set; }
        public RawPAFAddress RawAddress { get; set; }
    }

    public class Address
    {
        public string[] Lines { get; set; }
    }

    public class RawPAFAddress
    {
        public string Organisation { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// Unsigned: these keys and BuildingNumber default to 0 when absent from the reply, and
        /// cannot hold negative values.
        /// </summary>
        public uint AddressKey { get; set; }
        public uint OrganisationKey { get; set; }
        public string PostcodeType { get; set; }
        public uint BuildingNumber { get; set; }
        public string BuildingName { get; set; }
        public string SubBuildingName { get; set; }
        public string DependentThoroughfareName { get; set; }
        public string DependentThoroughfareDesc { get; set; }
        public string ThoroughfareName { get; set; }
        public string ThoroughfareDesc { get; set; }
        public string DoubleDependentLocality { get; set; }
        public string DependentLocality { get; set; }
        public string Locality { get; set; }
        public string Postcode { get; set; }
        public string Dps { get; set; }
        public string PoBox { get; set; }
        public string PostalCounty { get; set; }
        public string TraditionalCounty { get; set; }
        public string AdministrativeCounty { get; set; }
        public string CountryISO2 { get; set; }
        public string UniqueReference { get; set; }
        /// <summary>
        /// Nested position details, which stay null if the reply has no location.
        /// </summary>
        public Position Location { get; set; }

    }

    public class Position
    {
        public int Easting { get; set; }
        public int Northing { get; set; }
        public string GridReference { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string CountyCode { get; set; }
        public string County { get; set; }
        public string DistrictCode { get; set; }
        public string District { get; set; }
        public string WardCode { get; set; }
        public string Ward { get; set; }
        public string Country { get; set; }
    }



}
