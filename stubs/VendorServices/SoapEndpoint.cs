// Stand-in for the vendor's SOAP web services (webservices.vendor.example), which can't be had here: serves one
// service contract, the interface of the project's own client, as SOAP 1.1 document/literal, reading and writing the
// messages with XmlSerializer the way the client's XmlSerializerFormat does, so the client talks to it unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;

namespace VendorServices
{
    public class SoapEndpoint
    {
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        readonly object service;
        readonly Dictionary<string, (MethodInfo Method, XmlSerializer Request, XmlSerializer Response)> operations;

        public SoapEndpoint(Type contract, object service)
        {
            this.service = service;
            var ns = contract.GetCustomAttribute<ServiceContractAttribute>().Namespace;
            var importer = new XmlReflectionImporter();
            operations = contract.GetMethods().ToDictionary(m => m.Name, m => (m,
                Serializer(importer, m.Name, ns, m.GetParameters().Select(p => (p.Name, p.ParameterType))),
                Serializer(importer, m.Name + "Response", ns, new[] { (m.Name + "Result", m.ReturnType) })));
        }

        /// <summary>The wrapper element of an operation's request or response, one child element per part.</summary>
        static XmlSerializer Serializer(XmlReflectionImporter importer, string element, string ns, IEnumerable<(string Name, Type Type)> parts)
        {
            var members = parts.Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.Type }).ToArray();
            return XmlSerializer.FromMappings(new[] { importer.ImportMembersMapping(element, ns, members, true) })[0];
        }

        public async Task Handle(HttpContext http)
        {
            var request = new MemoryStream();
            await http.Request.Body.CopyToAsync(request);
            request.Position = 0;

            var reader = XmlReader.Create(request);
            reader.ReadToFollowing("Body", SoapNamespace);
            reader.ReadStartElement();
            reader.MoveToContent();
            var operation = operations[reader.LocalName];
            var result = operation.Method.Invoke(service, (object[])operation.Request.Deserialize(reader));

            var response = new MemoryStream();
            using (var writer = XmlWriter.Create(response, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("s", "Envelope", SoapNamespace);
                writer.WriteStartElement("s", "Body", SoapNamespace);
                operation.Response.Serialize(writer, new[] { result });
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            http.Response.ContentType = "text/xml; charset=utf-8";
            http.Response.ContentLength = response.Length;
            await http.Response.Body.WriteAsync(response.ToArray());
        }
    }
}
