using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using System.Web;

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// Abstract base class for reading a series of records of fields from a text stream
    /// </summary>
    [ComVisible(true)]
    public abstract class RecordReader : IDisposable, IEnumerable<string[]>
    {
        /// <summary>
        /// True only when the reader was opened from a filename. Only then does Dispose close
        /// Reader.
        /// </summary>
        private readonly bool _streamOwner;
        private readonly TraceSource _traceSource;

        /// <summary>
        /// Initializes a new instance of <see cref="RecordReader"/> that reads from the specified file
        /// </summary>
        protected RecordReader(string filename) : this(filename, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordReader"/> that reads from the specified file
        /// </summary>
        protected RecordReader(string filename, Encoding encoding)
        {
            // Reader and the trace source are created only for a non-null filename.
            if (filename != null)
            {
                Reader = new StreamReader(filename, encoding);
                _traceSource = new TraceSource(filename);
                _streamOwner = true;
            }

            TrimFields = true;
            DecodeHTML = false;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordReader"/> that reads from the given stream
        /// </summary>
        protected RecordReader(Stream stream)
            : this(stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordReader"/> that reads from the given stream
        /// </summary>
        protected RecordReader(Stream stream, Encoding encoding)
        {
            Reader = new StreamReader(stream, encoding);
            _traceSource = new TraceSource(GetType().Name);
            _streamOwner = false;
            TrimFields = true;
            DecodeHTML = false;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordReader"/> that reads from the given text reader
        /// </summary>
        protected RecordReader(TextReader reader)
        {
            Reader = reader;
            _traceSource = new TraceSource(GetType().Name);
            _streamOwner = false;
            TrimFields = true;
            DecodeHTML = false;
        }

        /// <summary>
        /// Gets the text reader that the records are read from
        /// </summary>
        protected TextReader Reader { get; private set; }

        /// <summary>
        /// Gets or sets a flag to indicate if fields should be trimmed of white space
        /// </summary>
        [Description("Indicates whether white space at the start and end of each field value should be removed")]
        [DefaultValue(true)]
        public bool TrimFields { get; set;}

        /// <summary>
        /// Gets or sets a flag to indicate if HTML fields should be converted prior to being returned
        /// </summary>
        [Description("Indicates if any values should be decoded as HTML")]
        [DefaultValue(false)]
        public bool DecodeHTML { get; set; }

        /// <summary>
        /// Reads an individual record from the underlying text reader
        /// </summary>
        /// <returns>The record as a series of string instances</returns>
        public string[] ReadRecord()
        {
            // Trimming runs before HTML decoding, so white space produced only by decoding (such
            // as from "&#32;") is kept.
            var record = ReadRecordInternal();

            if (record == null) return null;

            for (var i = 0; i < record.Length; i++)
            {
                // Null entries are left as null by both steps.
                if (TrimFields && record[i] != null)
                    record[i] = record[i].Trim();
                if (DecodeHTML && record[i] != null)
                    record[i] = HttpUtility.HtmlDecode(record[i]); ;
            }

            return record;
        }

        /// <summary>
        /// Derived classes must override this method to add specific record reading to the new line reading
        /// </summary>
        /// <returns></returns>
        protected abstract string[] ReadRecordInternal();

        /// <summary>
        /// Reads the next line from the text, remove odd control characters
        /// </summary>
        protected virtual string ReadLine()
        {
            string ret;

            while (true)
            {
                ret = Reader.ReadLine();

                // A line made up of a single Ctrl-Z is skipped entirely. Ctrl-Z anywhere else
                // becomes a space.
                if (ret == "\x001A") continue; // crtl-Z allowed anywhere apparently (end of file)
                if (ret != null) ret = ret.Replace('\x001A', ' ');
                // A line made up of a single form feed is skipped too. The loop also ends on null
                // at the end of input.
                if (ret != "\x000C") break; // ctrl-L also 
            }

            // Form feeds inside a line are removed, not replaced with a space.
            if (ret != null) ret = ret.Replace("\x000C", "");
            _traceSource.TraceEvent(TraceEventType.Verbose, 0, "Reading line [{0}]", ret);
            return ret;
        }

        /// <summary>
        /// Closes the underlying resources used by this record reader
        /// </summary>
        public virtual void Dispose()
        {
            if (Reader != null)
            {
                // Readers built over a caller's stream or TextReader are not disposed, so the
                // caller keeps ownership.
                if (_streamOwner)
                    Reader.Dispose();

                Reader = null;
            }
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the values in the file
        /// </summary>
        public IEnumerator<string[]> GetEnumerator()
        {
            // Each enumeration continues from the shared reader's current position, so enumerating
            // a second time does not restart from the first record.
            while (true)
            {
                var record = ReadRecord();

                if (record == null) break;

                yield return record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an <see cref="IDataReader"/> that uses this reader as its underlying source
        /// </summary>
        public IDataReader ToDataReader(string[] fieldNames, Type[] fieldTypes)
        {
            // The returned data reader disposes this reader when it is closed.
            return new RecordDataReader(this, fieldNames, fieldTypes);
        }
    }
}
