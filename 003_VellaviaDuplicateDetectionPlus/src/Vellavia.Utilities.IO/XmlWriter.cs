using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;
using System.Xml.Xsl;
using System.IO;

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// XML Writer based on <see cref="XmlDocument"/>
    /// </summary>
    [ComVisible(true)]
    [Description("XML")]
    public class XmlWriter : RecordWriter
    {
        private XslCompiledTransform _xslt;
        private string _endElement;

        /// <summary>
        /// Initializes a new instance of <see cref="XmlWriter"/> for the given file
        /// </summary>
        public XmlWriter(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlWriter"/> for the given file
        /// </summary>
        public XmlWriter(string filename, Encoding encoding) : base(filename, encoding)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlWriter"/> for the given stream
        /// </summary>
        public XmlWriter(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlWriter"/> for the given stream
        /// </summary>
        public XmlWriter(Stream stream, Encoding encoding) : base(stream, encoding)
        {
        }

        /// <summary>
        /// Gets or sets the path to an optional XSLT stylesheet
        /// </summary>
        [Description("The full path to an XSLT stylesheet to apply to the produced file")]
        public string XsltPath { get; set; }

        /// <summary>
        /// Gets or sets the XML element to use as the record root
        /// </summary>
        [Description("The root element to use, if different from the default")]
        public string RootElement { get; set; }

        /// <summary>
        /// Gets or sets a list of 0-based field indexes which contain raw XML that should not be encoded as text
        /// </summary>
        [Description("The indexes of any fields which are already XML and should be written without further encoding")]
        public int[] XmlFields { get; set; }

        /// <summary>
        /// Writes an XML declaration, container open element, and loads the XSLT, if any
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The declaration uses the writer's encoding name. The default constructors use ASCII,
            // giving "us-ascii".
            WriteLine($"<?xml version=\"1.0\" encoding=\"{Encoding.WebName}\"?>");

            // RootElement is an opening tag only, with "<records>" as the default. Its closing tag
            // is derived below.
            if (String.IsNullOrEmpty(RootElement)) RootElement = "<records>";

            using (var reader = new StringReader(RootElement))
            {
                using (var xmlReader = System.Xml.XmlReader.Create(reader))
                {
                    // For example, "<ns:list xmlns:ns='u'>" gives "</ns:list>".
                    xmlReader.MoveToContent();

                    if (!String.IsNullOrEmpty(xmlReader.Prefix))
                        _endElement = $"</{xmlReader.Prefix}:{xmlReader.LocalName}>";
                    else
                        _endElement = $"</{xmlReader.LocalName}>";
                }
            }

            WriteLine(RootElement);

            if (String.IsNullOrEmpty(XsltPath)) return;

            _xslt = new XslCompiledTransform();
            _xslt.Load(XsltPath);
        }

        /// <summary>
        /// Writes a complete record to the underlying file
        /// </summary>
        public override void WriteRecord(string[] values)
        {
            var doc = new XmlDocument();

            var record = doc.CreateElement("record");
            doc.AppendChild(record);

            for (var i = 0; i < values.Length; i++)
            {
                // Field elements are numbered from 1 (field1, field2, and so on), while XmlFields
                // holds 0-based indexes.
                var field = doc.CreateElement("field" + (i + 1));

                if (XmlFields == null || Array.IndexOf(XmlFields, i) < 0)
                {
                    field.InnerText = values[i];
                }
                else
                {
                    var nested = new XmlDocument();
                    // No resolver is set, so external resources referenced by the fragment are not
                    // fetched while loading.
                    nested.XmlResolver = null;
                    // A value that is not well-formed XML throws here.
                    nested.LoadXml(values[i]);

                    if (nested.DocumentElement != null)
                    {
                        var node = doc.ImportNode(nested.DocumentElement, true);
                        field.AppendChild(node);
                    }
                }

                record.AppendChild(field);
            }

            string content;

            // Each record is written as a single line. With an XSLT, the transform output for that
            // one record replaces the raw element.
            if (_xslt == null)
            {
                content = doc.OuterXml;
            }
            else
            {
                using (var builder = new StringWriter())
                {
                    _xslt.Transform(doc, null, builder);
                    content = builder.ToString();
                }
            }

            WriteLine(content);
        }

        /// <summary>
        /// Writes a complete series of records to the underlying file
        /// </summary>
        public override void WriteRecords(string[][] records)
        {
            foreach (var r in records)
                WriteRecord(r);
        }

        /// <summary>
        /// Writes the closing container and disposes of the underlying resources
        /// </summary>
        public override void Dispose()
        {
            // The closing root tag must be written before the base class releases the writer.
            WriteLine(_endElement);
            base.Dispose();
        }
    }
}
