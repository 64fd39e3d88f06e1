using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Ignore Spelling: jpath

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// JSON Reader based on Newtonsoft.Json
    /// </summary>
    [ComVisible(true)]
    [Description("Json")]
    public class JsonReader : RecordReader
    {
        private IEnumerator<JToken> _records;
        private string[] _fieldJPaths;
        
        /// <summary>
        /// Initializes a new instance of <see cref="JsonReader"/> that reads from the specified file
        /// </summary>
        public JsonReader(string filename) : base(filename) { }

        /// <summary>
        /// Initializes a new instance of <see cref="JsonReader"/> that reads from the specified file
        /// </summary>
        public JsonReader(string filename, Encoding encoding) : base(filename, encoding) { }

        /// <summary>
        /// Initializes a new instance of <see cref="JsonReader"/> that reads from the specified stream
        /// </summary>
        public JsonReader(Stream stream) : base(stream) { }
        /// <summary>
        /// Initializes a new instance of <see cref="JsonReader"/> that reads from the specified stream
        /// </summary>
        public JsonReader(Stream stream, Encoding encoding) : base(stream, encoding) { }

        /// <summary>
        /// Initializes a new instance of <see cref="JsonReader"/> that reads from the specified reader
        /// </summary>
        public JsonReader(TextReader reader) : base(reader) { }

        /// <summary>
        /// Gets or sets the JPath expression used to identify the nodes that represent individual records
        /// </summary>
        [Description("A JPath query that identifies the nodes in the document that represent individual records")]
        public string RecordJPath { get; set; }

        /// <summary>
        /// Gets or sets the JPath expressions used to extract values for each field from a record node, separated by '|'
        /// </summary>
        [Description("A list of JPath queries, separated by | characters, that identify the values to extract from the record nodes for each field")]
        public string FieldsJPath { get; set; }

        /// <summary>
        /// Parses the whole document before the text reader is released, so the record enumerator
        /// then works only on the in-memory token tree.
        /// </summary>
        private void Open()
        {
            using (var jsonReader = new JsonTextReader(Reader))
            {
                var doc = JToken.ReadFrom(jsonReader);
                _records = doc.SelectTokens(RecordJPath).GetEnumerator();
            }

            // Each field path is trimmed, so "a | b" and "a|b" select the same tokens.
            _fieldJPaths = FieldsJPath.Split('|').Select(s => s.Trim()).ToArray();
        }

        private void EnsureOpen()
        {
            // A null enumerator means the reader has not been opened yet. Opening waits for the
            // first read so RecordJPath and FieldsJPath can be set after construction.
            if (_records == null) Open();
        }

        /// <summary>
        /// Reads an individual record from the underlying text reader
        /// </summary>
        /// <returns>The record as a series of string instances</returns>
        protected override string[] ReadRecordInternal()
        {
            EnsureOpen();

            if (!_records.MoveNext()) return null;

            var record = _records.Current as JObject;
            // A matched token that is not a JSON object also returns null, and callers treat that
            // as the end of the records.
            if (record == null) return null;

            var values = new List<string>();

            foreach (var fieldPath in _fieldJPaths)
            {
                var fieldNodes = record.SelectTokens(fieldPath);

                if (fieldNodes == null)
                {
                    values.Add("");
                    continue;
                }

                var arrayNodes = fieldNodes.ToArray();

                // A path matching several tokens adds one value per token, so a record can hold
                // more values than there are paths. For example, "a|b" where b matches two tokens
                // gives three values. A path with no match still adds one empty value to keep the
                // later values in place.
                if (arrayNodes.Any())
                    values.AddRange(arrayNodes.Select(n => n.ToString()));
                else
                    values.Add("");
            }

            return values.ToArray();
        }
    }
}
