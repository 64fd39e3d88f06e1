/*
 * Converts SDK organisation requests to and from XML through SerializableOrganizationRequest
 * wrappers, using XmlSerializer instances that are built once and reused. The static constructor
 * gathers the extra known types and builds the single-request serializer; the array serializer is
 * built on first use. WrapInAction serialises a request into a string parameter of a custom action
 * request, adding a hash when the request is marked as system.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;

namespace Vellavia.DuplicateDetectionPlus.Models.QueueModels
{
    internal static class OrganizationRequestSerializer
    {
        private static readonly Type[] ExtraTypes;
        private static readonly XmlSerializer RequestSerializer;
        /// <summary>
        /// The lambda reads ExtraTypes only when Value is first used, which is after the static
        /// constructor has filled it.
        /// </summary>
        private static readonly Lazy<XmlSerializer> RequestsSerializer = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(SerializableOrganizationRequest[]), ExtraTypes));

        static OrganizationRequestSerializer()
        {
            const string optionSetValueCollectionName = "Microsoft.Xrm.Sdk.OptionSetValueCollection";
            Type[] types = { typeof(SerializableEntity), typeof(EntityReference), typeof(Money), typeof(OptionSetValue), typeof(Relationship), typeof(EntityReferenceCollection) };
            // Looked up by name so that the type is added only when the loaded SDK assembly
            // defines it.
            Type otherType = typeof(OptionSetValue).Assembly.GetType(optionSetValueCollectionName);
            if (otherType != null)
            {
                types = types.Concat(new[] { otherType }).ToArray();
            }

            ExtraTypes = types;
            RequestSerializer = new XmlSerializer(typeof(SerializableOrganizationRequest), ExtraTypes);
        }

        public static string Serialize(this OrganizationRequest request)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer xs = RequestSerializer;
                xs.Serialize(stream, new SerializableOrganizationRequest(request));

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static string Serialize(this System.Collections.Generic.IEnumerable<OrganizationRequest> requests)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer xs = RequestsSerializer.Value;
                // The output has an array as its root, which Deserialize, reading a single
                // request, does not accept.
                xs.Serialize(stream, requests.Select(r => new SerializableOrganizationRequest(r)).ToArray());

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Expects text produced by the single-request Serialize overload.
        /// </summary>
        public static OrganizationRequest Deserialize(string request)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(request)))
            {
                XmlSerializer xs = RequestSerializer;
                SerializableOrganizationRequest serializableRequest = (SerializableOrganizationRequest)xs.Deserialize(stream);
                return serializableRequest.ToOrganizationRequest();
            }
        }

        public static OrganizationRequest WrapInAction(this OrganizationRequest request, bool system, Guid user)
        {
            string req = request.Serialize();
            string auth = "";

            // For a system request the hash covers the exact XML text, the user id and the key, so
            // a change to any of them gives a different value; otherwise User is an empty string.
            if (system)
            {
                auth = req + ":" + user + ":" + ExecuteMissingWebAPIAction.UserKey;
                auth = Encryption.HashPassword(auth);
            }

            OrganizationRequest ar = new OrganizationRequest("vellavia_ExecuteMissingWebAPIAction");

            ar.Parameters.Add("Request", req);
            ar.Parameters.Add("User", auth);

            return ar;
        }
    }
}
