/*
 * Decodes license keys and enforces them. GetLicenseExpiry turns a Base64 key into an expiry date
 * by decrypting it with a key and IV derived from a fixed password salted with the current
 * organisation's id, so the result depends on that organisation. VerifyLicense reads the key of
 * the newest provenance config record and throws if the key is missing, does not decode, or has
 * passed its expiry.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
    internal static class LicenseVerifier
    {
        public static void VerifyLicense(IOrganizationService org)
        {
            var query = new QueryExpression("vellavia_provenanceconfig");
            query.ColumnSet = new ColumnSet("vellavia_licensekey");
            // Sorting newest first with TopCount 1 means SingleOrDefault sees at most one record,
            // so it cannot throw for having several.
            query.AddOrder("createdon", OrderType.Descending);
            query.TopCount = 1;
            Entity organisationDefaults = org.RetrieveMultiple(query).Entities.SingleOrDefault();
            string licenseKey = organisationDefaults?.GetAttributeValue<string>("vellavia_licensekey");

            // This covers both a missing config record and a record without a key.
            if (licenseKey == null)
            {
                throw new InvalidPluginExecutionException("vellavia provenance™ is not currently licensed");
            }

            DateTime? licenseExpiry = GetLicenseExpiry(org, licenseKey);

            if (licenseExpiry == null)
            {
                throw new InvalidPluginExecutionException("vellavia provenance™ license is invalid");
            }

            // The decoded date is compared with the current UTC time.
            if (licenseExpiry < DateTime.UtcNow)
            {
                throw new InvalidPluginExecutionException($"vellavia provenance™ license expired at {licenseExpiry:s}");
            }
        }

        public static DateTime? GetLicenseExpiry(IOrganizationService org, string key)
        {
            key = key.Trim();
            // Fix padding if required
            if (key.Length % 4 != 0)
            {
                // Restores Base64 padding. For example, a 10-character key gets two '=' signs to
                // reach 12, and an 11-character key gets one.
                key += new string('=', 4 - key.Length % 4);
            }

            // WhoAmI supplies the organisation id that is used below as the salt.
            var response = (WhoAmIResponse) org.Execute(new WhoAmIRequest());

            Guid orgId = response.OrganizationId;
            // The first 32 derived bytes form the key and the next 16 form the IV, so the order of
            // the two GetBytes calls matters.
            var passwordBytes = new Rfc2898DeriveBytes("LICENSE_KEY_PASSWORD_PLACEHOLDER", orgId.ToByteArray());
            var decryptor = new RijndaelManaged().CreateDecryptor(passwordBytes.GetBytes(32), passwordBytes.GetBytes(16));
            try
            {
                using (var source = new MemoryStream(Convert.FromBase64String(key)))
                using (var cryptoSteam = new CryptoStream(source, decryptor, CryptoStreamMode.Read))
                using (var reader = new BinaryReader(cryptoSteam))
                {
                    // Only the first 8 decrypted bytes are read, as a DateTime binary value.
                    return DateTime.FromBinary(reader.ReadInt64());
                }
            }
            catch
            {
                // Any failure, such as invalid Base64, bad padding or too few bytes, is reported
                // as null rather than thrown.
                return null;
            }
        }
    }
}
