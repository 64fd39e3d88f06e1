/*
 * Adapts a RecordReader to IDataReader, turning each string record into a row of objects converted
 * to per-field types. The constructor reads the first record ahead so that, when no names are
 * given, the field count comes from it. Read then hands out that buffered row before pulling
 * further records through ReadRecord. The typed getters cast the current row's boxed values, so
 * the field types passed in decide which getters succeed. Close disposes the wrapped reader.
 */
using System;
using System.Data;

using Vellavia.Utilities.Reflection;

namespace Vellavia.Utilities.IO
{
    class RecordDataReader : IDataReader
    {
        private RecordReader _reader;
        /// <summary>
        /// Holds the first record, read in the constructor and already converted; Read returns it
        /// before reading any more.
        /// </summary>
        private object[] _initial;
        private object[] _current;
        private bool _eof;

        private readonly string[] _fieldNames;
        private readonly Type[] _fieldTypes;

        public RecordDataReader(RecordReader reader, string[] fieldNames, Type[] fieldTypes)
        {
            _reader = reader;
            _fieldNames = fieldNames;
            _fieldTypes = fieldTypes;

            // Reading ahead here lets the default field names match the first record's width. A
            // first record of three values yields Field0, Field1 and Field2, and an empty source
            // yields no fields.
            _initial = reader.ReadRecord();

            if (_fieldNames == null)
            {
                if (_initial == null)
                    _fieldNames = new string[0];
                else
                    _fieldNames = new string[_initial.Length];

                for (var i = 0; i < _fieldNames.Length; i++)
                    _fieldNames[i] = String.Format("Field{0}", i);
            }

            // Without given types, every field stays a string.
            if (_fieldTypes == null)
            {
                _fieldTypes = new Type[_fieldNames.Length];

                for (var i = 0; i < _fieldTypes.Length; i++)
                    _fieldTypes[i] = typeof (string);
            }

            _initial = ConvertTypes((string[])_initial);
        }

        /// <summary>
        /// Looks the name up through GetOrdinal, which returns -1 when no field has that name.
        /// </summary>
        public object this[string name] => this[GetOrdinal(name)];

        public object this[int i] => _current[i];

        public int Depth => 0;

        public int FieldCount => _fieldNames.Length;

        public bool IsClosed => _reader == null;

        public int RecordsAffected { get; private set; }

        public void Close()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public bool GetBoolean(int i)
        {
            return (bool) this[i];
        }

        public byte GetByte(int i)
        {
            return (byte) this[i];
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            var value = (byte[])this[i];
            // Copies at most the bytes left after fieldOffset, and never fewer than zero. A
            // 10-byte value read at offset 8 with length 5 copies 2.
            var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldOffset));
            Array.Copy(value, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        public char GetChar(int i)
        {
            return (char) this[i];
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            var value = (char[])this[i];
            var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldoffset));
            Array.Copy(value, fieldoffset, buffer, bufferoffset, count);
            return count;
        }

        public IDataReader GetData(int i)
        {
            return (IDataReader) this[i];
        }

        public string GetDataTypeName(int i)
        {
            return _fieldTypes[i].Name;
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime) this[i];
        }

        public decimal GetDecimal(int i)
        {
            return (decimal) this[i];
        }

        public double GetDouble(int i)
        {
            return (double) this[i];
        }

        public Type GetFieldType(int i)
        {
            return _fieldTypes[i];
        }

        public float GetFloat(int i)
        {
            return (float) this[i];
        }

        public Guid GetGuid(int i)
        {
            return (Guid) this[i];
        }

        public short GetInt16(int i)
        {
            return (short) this[i];
        }

        public int GetInt32(int i)
        {
            return (int) this[i];
        }

        public long GetInt64(int i)
        {
            return (long) this[i];
        }

        public string GetName(int i)
        {
            return _fieldNames[i];
        }

        public int GetOrdinal(string name)
        {
            return Array.IndexOf(_fieldNames, name);
        }

        public DataTable GetSchemaTable() => throw new NotImplementedException();

        public string GetString(int i)
        {
            return (string) this[i];
        }

        public object GetValue(int i)
        {
            // Values that ConvertTypes left null, such as empty text in a non-string field, are
            // reported as DBNull.
            return this[i] ?? DBNull.Value;
        }

        public int GetValues(object[] values)
        {
            // Copies only as many values as both arrays can hold and returns that count.
            var count = Math.Min(values.Length, _current.Length);
            Array.Copy(_current, values, count);
            return count;
        }

        public bool IsDBNull(int i)
        {
            return this[i] == null;
        }

        public bool NextResult()
        {
            return false;
        }

        public bool Read()
        {
            // Once the wrapped reader has returned null, further calls return false without
            // reading again.
            if (_eof) return false;

            if (_initial == null)
                _initial = ConvertTypes(_reader.ReadRecord());

            // The first call hands out the record buffered by the constructor; each later call
            // reads and converts a new one.
            if (_current == null)
                _current = _initial;
            else
                _current = ConvertTypes(_reader.ReadRecord());
            
            // RecordsAffected counts the rows handed out, not rows changed.
            if (_current == null)
                _eof = true;
            else
                RecordsAffected++;

            return _current != null;
        }

        private object[] ConvertTypes(string[] values)
        {
            if (values == null) return null;

            var result = new object[values.Length];

            for (var i = 0; i < values.Length; i++)
            {
                // Values beyond the number of known field types, as when a record is wider than
                // the first one, are kept as strings.
                if (i >= _fieldTypes.Length)
                {
                    result[i] = values[i];
                }
                else
                {
                    // Empty or null text in a non-string field becomes null rather than being
                    // converted, so IsDBNull reports it; string fields keep the empty value.
                    if (String.IsNullOrEmpty(values[i]) && _fieldTypes[i] != typeof (string))
                        result[i] = null;
                    else
                    {
                        try
                        {
                            result[i] = TypeConverter.ChangeType(values[i], _fieldTypes[i]);
                        }
                        catch (Exception ex)
                        {
                            // Any conversion failure is rethrown as a FormatException naming the
                            // field, with the original error as the inner exception.
                            throw new FormatException($"Error converting value for field {_fieldNames[i]}", ex);
                        }
                    }
                }
            }

            return result;
        }
    }
}
