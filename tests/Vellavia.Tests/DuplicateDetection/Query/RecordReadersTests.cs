/*
 * Checks three record adapters over in-memory text and streams: delimited text read through a
 * data-reader view and a caching wrapper, JSON records picked out by JSONPath, and the complete
 * output of an XML writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vellavia.Utilities.Database;
using Vellavia.Utilities.IO;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Query
{
    // The record readers and writers of Vellavia.Utilities.IO and Vellavia.Utilities.Database.
    public class RecordReadersTests
    {
        [Fact]
        public void DataReadersCopyAsManyValuesAsBothTheRecordAndTheBufferHold()
        {
            var reader = new DelimitedReader(new StringReader("a;b\nd;e")) { Delimiter = ";" }.ToDataReader(null, null);
            reader.Read();
            var shorter = new object[1];

            // A one-slot buffer takes only the first of the record's two values, and the returned
            // count is 1.
            Assert.Equal(1, reader.GetValues(shorter));
            Assert.Equal(new object[] { "a" }, shorter);

            // The wrapper goes on from where the inner reader stands, so its first Read yields the
            // second record.
            var cached = new CachedDataReader(reader);
            cached.Read();
            var longer = new object[3];

            // A three-slot buffer gets both values, the count is 2 and the spare slot stays null.
            Assert.Equal(2, cached.GetValues(longer));
            Assert.Equal(new object[] { "d", "e", null }, longer);
        }

        [Fact]
        public void JsonReaderStopsAtARecordThatIsNotAnObject()
        {
            var reader = new JsonReader(new StringReader("{ \"rows\": [ { \"name\": \"a\" }, \"b\", { \"name\": \"c\" } ] }"))
            {
                RecordJPath = "$.rows[*]",
                FieldsJPath = "name"
            };

            // The string "b" ends the sequence, so "c" is never returned even though it is an
            // object.
            Assert.Equal(new[] { "a" }, reader.Select(record => record[0]));
        }

        [Fact]
        public void XmlWriterStartsWithTheDeclarationAndTheRootElement()
        {
            var stream = new MemoryStream();

            using (var writer = new XmlWriter(stream) { RootElement = "<people>" })
                writer.WriteRecord(new[] { "Ann" });

            var nl = Environment.NewLine;
            // The root element is given with its angle brackets, fields are named by position, and
            // disposing the writer closes the root.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"us-ascii\"?>" + nl + "<people>" + nl + "<record><field1>Ann</field1></record>" + nl + "</people>" + nl,
                Encoding.ASCII.GetString(stream.ToArray()));
        }
    }
}
