using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Vellavia.Utilities.IO
{
    /// <summary>
    /// Reads records whose fields are separated by a delimiter; a field may be enclosed in quotes, within which
    /// the delimiter and line breaks are part of the value and a doubled quote stands for one quote
    /// </summary>
    [ComVisible(true)]
    [Description("Delimited")]
    public class DelimitedReader : RecordReader
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DelimitedReader"/> that reads from the given text reader
        /// </summary>
        public DelimitedReader(TextReader reader) : base(reader)
        {
            Delimiter = ",";
            Quote = "\"";
        }

        /// <summary>
        /// Gets or sets the text that separates the fields of a record
        /// </summary>
        [Description("The text that separates the fields of a record")]
        [DefaultValue(",")]
        public string Delimiter { get; set; }

        /// <summary>
        /// Gets or sets the text that encloses a field value
        /// </summary>
        [Description("The text that can enclose a field value containing the delimiter or a line break")]
        [DefaultValue("\"")]
        public string Quote { get; set; }

        /// <summary>
        /// Reads an individual record from the underlying text reader
        /// </summary>
        /// <returns>The record as a series of string instances</returns>
        protected override string[] ReadRecordInternal()
        {
            var line = ReadLine();

            if (line == null) return null;

            var fields = new List<string>();
            var field = new StringBuilder();
            var fieldStart = true;
            var quoted = false;
            var pos = 0;

            while (true)
            {
                if (quoted && pos >= line.Length)
                {
                    // The quoted value goes on over the line break
                    line = ReadLine();

                    if (line == null) break;

                    field.Append('\n');
                    pos = 0;
                }
                else if (quoted && IsAt(line, pos, Quote))
                {
                    if (IsAt(line, pos + Quote.Length, Quote))
                    {
                        field.Append(Quote);
                        pos += Quote.Length;
                    }
                    else
                    {
                        quoted = false;
                    }

                    pos += Quote.Length;
                }
                else if (quoted)
                {
                    field.Append(line[pos++]);
                }
                else if (pos >= line.Length)
                {
                    break;
                }
                else if (IsAt(line, pos, Delimiter))
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    fieldStart = true;
                    pos += Delimiter.Length;
                }
                else if (fieldStart && IsAt(line, pos, Quote))
                {
                    quoted = true;
                    fieldStart = false;
                    pos += Quote.Length;
                }
                else
                {
                    field.Append(line[pos++]);
                    fieldStart = false;
                }
            }

            fields.Add(field.ToString());

            return fields.ToArray();
        }

        private static bool IsAt(string line, int pos, string text)
        {
            return !String.IsNullOrEmpty(text) && pos + text.Length <= line.Length && String.CompareOrdinal(line, pos, text, 0, text.Length) == 0;
        }
    }
}
