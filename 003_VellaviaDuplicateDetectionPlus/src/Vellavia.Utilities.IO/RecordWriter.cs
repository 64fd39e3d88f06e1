using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// Abstract base class for writing a sequence of records to a text stream
    /// </summary>
    [ComVisible(true)]
    public abstract class RecordWriter : IDisposable
    {
        private StreamWriter _writer;
        /// <summary>
        /// True only when the writer opened the file itself. Only then does Dispose close it
        /// instead of just flushing.
        /// </summary>
        private readonly bool _streamOwner;
        private readonly TraceSource _trace;
        private string _customLineEnding;
        private bool _initialized;
        
        /// <summary>
        /// Initializes a new instance of <see cref="RecordWriter"/> that writes to the specified file as ASCII
        /// </summary>
        protected RecordWriter(string filename) : this(filename, Encoding.ASCII)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordWriter"/> that writes to the specified file using the given encoding
        /// </summary>
        protected RecordWriter(string filename, Encoding encoding)
        {
            // A null filename leaves the writer and trace source unset.
            if (filename == null) return;

            _writer = new StreamWriter(filename, false, encoding);
            _trace = new TraceSource(filename);
            _streamOwner = true;
        }


        /// <summary>
        /// Initializes a new instance of <see cref="RecordWriter"/> that writes to the specified stream as ASCII
        /// </summary>
        protected RecordWriter(Stream stream) : this(stream, Encoding.ASCII)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecordWriter"/> that writes to the specified stream using the given encoding
        /// </summary>
        protected RecordWriter(Stream stream, Encoding encoding)
        {
            _writer = new StreamWriter(stream, encoding);
            _trace = new TraceSource(GetType().Name);
            _streamOwner = false;
        }

        /// <summary>
        /// Writes a complete record to the underlying file
        /// </summary>
        public abstract void WriteRecord(string[] values);

        /// <summary>
        /// Writes a complete series of records to the underlying file
        /// </summary>
        public abstract void WriteRecords(string[][] records);

        /// <summary>
        /// Writes the given string to the underlying file
        /// </summary>
        protected void WriteLine(string line)
        {
            WriteLine(line, 0);
        }

        /// <summary>
        /// Writes the given string to the underlying file and returns false if doing so would exceed the
        /// given stream size
        /// </summary>
        protected bool WriteLine(string line, int maxStreamSize)
        {
            // The flag is set before Initialize runs, so WriteLine calls made inside Initialize do
            // not re-enter it. Any header output therefore comes before the first record.
            if (!_initialized)
            {
                _initialized = true;
                Initialize();
            }

            _trace.TraceEvent(TraceEventType.Verbose, 0, "Writing line [{0}]", line);

            // A limit of zero or less disables the size check.
            if (maxStreamSize > 0)
            {
                // Flushing makes BaseStream.Length include buffered text. Length requires a
                // seekable stream.
                _writer.Flush();

                // The line ending is not counted. For example, with 990 bytes written, a 20-byte
                // line and a 1000-byte limit, nothing is written and false is returned.
                if (_writer.BaseStream.Length + _writer.Encoding.GetByteCount(line) > maxStreamSize)
                    return false;
            }

            _writer.Write(line);

            var lineEnding = GetLineEnding();

            if (!String.IsNullOrEmpty(lineEnding))
                _writer.Write(lineEnding);

            return true;
        }

        /// <summary>
        /// Gets or sets the value that will be written to the end of every line. Override this method to hard-code a value for a
        /// specific format
        /// </summary>
        [Description("The value to use as a line ending if different from the system default")]
        public virtual string CustomLineEnding
        {
            // The getter exposes CR and LF as the escapes "\r" and "\n" so the value can be edited
            // as plain text. The setter converts the escapes back, so setting "\r\n" stores a real
            // CR LF.
            get { return _customLineEnding?.Replace("\r", "\\r").Replace("\n", "\\n"); }
            set { _customLineEnding = value.Replace("\\r", "\r").Replace("\\n", "\n"); }
        }

        /// <summary>
        /// Gets the value that should be used as a line ending
        /// </summary>
        protected virtual string GetLineEnding()
        {
            // An empty or unset custom ending falls back to Environment.NewLine.
            return String.IsNullOrEmpty(_customLineEnding) ? Environment.NewLine : _customLineEnding;
        }

        /// <summary>
        /// Allows a derived class to write any initial output to the writer
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Gets the encoding used by the underlying writer
        /// </summary>
        protected Encoding Encoding => _writer.Encoding;

        /// <summary>
        /// Flushes the content, if any, and closes the underlying file.
        /// Derived classes should override, call base(), then output any closing content
        /// </summary>
        public virtual void Dispose()
        {
            if (_writer != null)
            {
                // A caller-owned stream is flushed but left open.
                if (_streamOwner)
                    _writer.Dispose();
                else
                    _writer.Flush();

                _writer = null;
            }
        }
    }
}
