/*
 * Streams an XML document and turns each element found at a fixed element path into a record of
 * strings picked out by XPath. Open parses the record path into a list of element names, innermost
 * first, and prepares the field XPaths and namespace prefixes; it runs lazily on the first read.
 * MoveToNextRecord walks the reader while a stack tracks the names of open elements, stopping when
 * the stack matches the path. ReadRecordInternal then loads just that element into its own small
 * document, applies the optional filter and evaluates each field XPath against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// XML Reader based on <see cref="System.Xml.XmlDocument"/>
    /// </summary>
    [ComVisible(true)]
    [Description("XML")]
    public class XmlReader : RecordReader
    {
        /// <summary>
        /// Record path element names from innermost to outermost, matching the order Stack.ToArray
        /// gives, with * standing for any name.
        /// </summary>
        private string[] _elementNames;
        private XPathExpression _recordFilter;
        /// <summary>
        /// Local names of the elements currently open in the reader, innermost on top.
        /// </summary>
        private Stack<string> _stack;
        private System.Xml.XmlReader _reader;
        private XPathExpression[] _fieldXPaths;
        private System.Xml.IXmlNamespaceResolver _namespaceManager;

        private IDictionary<string, string> _namespaces;

        /// <summary>
        /// Initializes a new instance of <see cref="XmlReader"/> that reads from the specified file
        /// </summary>
        public XmlReader(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlReader"/> that reads from the specified stream
        /// </summary>
        public XmlReader(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlReader"/> that reads from the specified file
        /// </summary>
        public XmlReader(string filename, Encoding encoding) : base(filename, encoding)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="XmlReader"/> that reads from the specified stream
        /// </summary>
        public XmlReader(Stream stream, Encoding encoding) : base(stream, encoding)
        {
        }

        /// <summary>
        /// Gets or sets the XPath expression to use to identify record nodes
        /// </summary>
        [Description("An XPath query that identifues the nodes in the document that represent individual records. Only simple /element/child queries are supported, with an optional filter applied at the deepest level e.g. /element/child[@attr='value']")]
        public string RecordXPath { get; set; }

        /// <summary>
        /// Gets or sets the XPath expression to use to extract values from each record node
        /// </summary>
        [Description("A list of XPath queries, separated by | characters, that identify the values to extract from the record nodes for each field")]
        public string FieldsXPath { get; set; }

        /// <summary>
        /// Gets or sets a list of namespaces used by the source document, expressed as a semi-colon separated list in the format prefix=nsuri
        /// </summary>
        [Description("A list of namespace definitions in the format prefix=uri;prefix=uri, that identifies the namespace prefixes used in the FieldsXPath setting")]
        public string Namespaces { get; set; }

        private void Open()
        {
            // For /root/item[@a='1'], the split and reverse give item[@a='1'], root and an empty
            // string. The empty last entry shows the path began with /.
            _elementNames = RecordXPath.Split('/').Reverse().ToArray();

            if (_elementNames[0].EndsWith("]"))
            {
                // A bracket on the innermost step becomes a filter XPath compiled from that whole
                // step. The step is then cut back to the bare name, item in the example.
                _recordFilter = XPathExpression.Compile(_elementNames[0]);
                _elementNames[0] = _elementNames[0].Substring(0, _elementNames[0].IndexOf("["));
            }

            if (_elementNames.Length < 2 || _elementNames.Last() != "")
                throw new NotSupportedException("RecordXPath must start with /");

            _elementNames = _elementNames.Take(_elementNames.Length - 1).ToArray();

            if (_elementNames.Any(e => !IsSupported(e)))
                throw new NotSupportedException(RecordXPath + " is not a supported RecordXPath. Only a sequence of " +
                    "element names or * wildcards are supported, separated by /. The final element name can have a [condition] applied");

            _reader = System.Xml.XmlReader.Create(Reader);
            // Moves onto the first node. MoveToNextRecord examines the current node before reading
            // on, so this node is not skipped.
            _reader.Read();

            _stack = new Stack<string>();

            _fieldXPaths = FieldsXPath.Split('|').Select(XPathExpression.Compile).ToArray();

            // A value such as a=urn:x;b=urn:y becomes a prefix-to-URI map. When unset, the map
            // stays null and prefixes are resolved from the document itself.
            _namespaces = 
                String.IsNullOrEmpty(Namespaces) 
                    ? null 
                    : Namespaces.Split(';')
                        .Select(kvp => kvp.Split('='))
                        .ToDictionary(kvp => kvp[0], kvp => kvp[1]);
        }

        private void EnsureOpen()
        {
            if (_reader == null) Open();
        }

        /// <summary>
        /// Reads an individual record from the underlying text reader
        /// </summary>
        /// <returns>The record as a series of string instances</returns>
        protected override string[] ReadRecordInternal()
        {
            EnsureOpen();

            while (MoveToNextRecord())
            {
                var doc = new System.Xml.XmlDocument();

                // ReadNode consumes the whole record element, end tag included, so
                // MoveToNextRecord never sees its EndElement; the pop below removes the name it
                // pushed instead.
                var newNode = doc.ReadNode(_reader);
                doc.AppendChild(newNode);
                _stack.Pop();

                // The resolver is built once, on the first record, and attached to every field
                // XPath and to the filter so that prefixes in them can resolve.
                if (_namespaceManager == null)
                {
                    if (_namespaces == null)
                    {
                        // Without configured namespaces, prefixes are looked up in the reader's
                        // current scope.
                        _namespaceManager = new ReaderNamespaceManager(_reader);
                    }
                    else
                    {
                        var nameTable = new System.Xml.NameTable();
                        _namespaceManager = new System.Xml.XmlNamespaceManager(nameTable);

                        foreach (var kvp in _namespaces)
                            ((System.Xml.XmlNamespaceManager)_namespaceManager).AddNamespace(kvp.Key, kvp.Value);
                    }

                    foreach (var field in _fieldXPaths)
                        field.SetContext(_namespaceManager);

                    _recordFilter?.SetContext(_namespaceManager);
                }

                // Apply any element filter
                var root = _recordFilter == null ? newNode.CreateNavigator() : doc.CreateNavigator().SelectSingleNode(_recordFilter);

                // With a filter, the filter step is evaluated from the document root, so it
                // selects the record element only when the condition holds. A record that fails
                // the filter yields null here, and the loop moves on to the next record.
                if (root != null)
                {
                    var values = new List<string>();

                    foreach (var fieldPath in _fieldXPaths)
                    {
                        // A field XPath can match several nodes, and each match adds its own
                        // value, so records can differ in length. No match adds one empty string.
                        XPathNavigator[] nav = root.Select(fieldPath).OfType<XPathNavigator>().ToArray();

                        if (nav.Any())
                            values.AddRange(nav.Select(n => n.Value));
                        else
                            values.Add("");
                    }

                    return values.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Moves to the next record in the supplied xml
        /// </summary>
        private bool MoveToNextRecord()
        {
            var first = true;

            while (true)
            {
                // The first pass checks the node the reader already sits on; later passes advance
                // and stop at end of input.
                if (!first && !_reader.Read())
                    return false;

                first = false;

                if (_reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    _stack.Pop();

                // Self-closing elements are not pushed, as they have no EndElement to pop them, so
                // they can never be a record.
                if (_reader.NodeType == System.Xml.XmlNodeType.Element && !_reader.IsEmptyElement)
                {
                    var name = _reader.LocalName;
                    _stack.Push(name);

                    if (IsAtRecord())
                        break;
                }
            }

            return true;
        }

        private bool IsAtRecord()
        {
            // Only a stack exactly as deep as the path can match; names are compared from the
            // innermost outward.
            if (_stack.Count != _elementNames.Length)
                return false;

            var current = _stack.ToArray();

            for (int i = 0; i < _elementNames.Length; i++)
            {
                if (_elementNames[i] == "*") continue;

                if (current[i] != _elementNames[i])
                    return false;
            }

            return true;
        }

        private bool IsSupported(string xpathElement)
        {
            if (xpathElement == "*") return true;

            // Accepts a name that starts with a letter followed by word characters or hyphens,
            // excluding names that begin with XML in any case.
            return Regex.IsMatch(xpathElement, @"^(?!XML)[a-z][\w0-9-]*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Resolves prefixes through the live XmlReader, so lookups reflect the namespace
        /// declarations in scope wherever it currently sits; only LookupNamespace is supported.
        /// </summary>
        private class ReaderNamespaceManager : System.Xml.IXmlNamespaceResolver
        {
            private readonly System.Xml.XmlReader _reader;

            public ReaderNamespaceManager(System.Xml.XmlReader reader)
            {
                _reader = reader;
            }

            public IDictionary<string, string> GetNamespacesInScope(System.Xml.XmlNamespaceScope scope)
            {
                throw new NotImplementedException();
            }

            public string LookupNamespace(string prefix)
            {
                return _reader.LookupNamespace(prefix);
            }

            public string LookupPrefix(string namespaceName)
            {
                throw new NotImplementedException();
            }
        }
    }
}
