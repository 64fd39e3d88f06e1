/*
 * Reads every row of every result set from another data reader into memory, disposes that reader,
 * and then serves the rows through IDataReader. _data and _fieldNames hold one entry per result
 * set in source order, while _result and _index point at the current set and row. NextResult and
 * Read move these cursors, and each getter reads the cell at them. Typed getters unbox the stored
 * object directly, so the requested type must match the stored one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Database
{
    [ComVisible(true)]
    public class CachedDataReader : IDataReader
    {
        /// <summary>
        /// Starts on the first result set with the row cursor before its first row, so Read must be
        /// called before any value is read.
        /// </summary>
        public CachedDataReader(IDataReader reader)
        {
            _data = new List<IList<object[]>>();
            _fieldNames = new List<string[]>();

            _index = -1;
            // Captured once, before any rows are read, and not updated afterwards.
            RecordsAffected = reader.RecordsAffected;
            // The do-while stores the current set even when it has no rows, so an empty set still
            // keeps its column names.
            do
            {
                var datum = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    datum.Add(row);
                }
                _data.Add(datum);
                // Column names are taken per result set, so each set keeps its own schema.
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++)
                    names[i] = reader.GetName(i);

                _fieldNames.Add(names);
            } while (reader.NextResult());
            // The source reader is disposed here, so the caller must not use it afterwards.
            reader.Dispose();
        }

        public void Close()
        {
            // Only sets the flag; cached rows remain readable after Close or Dispose.
            IsClosed = true;
        }

        public int Depth => 0;

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public bool IsClosed { get; private set; }

        public bool NextResult()
        {
            // Past the last set it returns false and leaves both cursors unchanged.
            if (_result < _data.Count - 1)
            {
                _result++;
                _index = -1;
                return true;
            }
            return false;
        }

        public bool Read()
        {
            // On an empty set Count - 1 is -1, so the first Read returns false; after the last
            // row, Read returns false but that row stays current.
            if (_index < _data[_result].Count - 1)
            {
                _index++;
                return true;
            }
            return false;
        }

        public int RecordsAffected { get; }

        public void Dispose()
        {
            Close();
        }

        public int FieldCount => _fieldNames[_result].Length;

        public bool GetBoolean(int i)
        {
            return (bool)GetValue(i);
        }

        public byte GetByte(int i)
        {
            return (byte)GetValue(i);
        }

        /// <summary>
        /// With a null buffer it returns the full length; otherwise it copies at most length bytes
        /// from fieldOffset. Example: a 10-byte value, offset 8, length 5 copies 2 bytes; an offset
        /// past the end copies 0.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            var value = (byte[])GetValue(i);
            if (buffer == null)
                return value.Length;
            var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldOffset));
            Array.Copy(value, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        public char GetChar(int i)
        {
            return (char)GetValue(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            // The stored value must be a char array; a string cell throws InvalidCastException.
            var value = ((char[])GetValue(i));
            if (buffer == null)
                return value.Length;
            var count = (int)Math.Max(0, Math.Min(length, value.Length - fieldoffset));
            Array.Copy(value, fieldoffset, buffer, bufferoffset, count);
            return count;
        }

        public IDataReader GetData(int i)
        {
            return (IDataReader)GetValue(i);
        }

        public string GetDataTypeName(int i)
        {
            // Read from the current row's value, so a row must be current, and a null cell reports
            // DBNull.
            return GetValue(i).GetType().Name;
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)GetValue(i);
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)GetValue(i);
        }

        public double GetDouble(int i)
        {
            return (double)GetValue(i);
        }

        public Type GetFieldType(int i)
        {
            return GetValue(i).GetType();
        }

        public float GetFloat(int i)
        {
            return (float)GetValue(i);
        }

        public Guid GetGuid(int i)
        {
            return (Guid)GetValue(i);
        }

        public short GetInt16(int i)
        {
            return (short)GetValue(i);
        }

        public int GetInt32(int i)
        {
            return (int)GetValue(i);
        }

        /// <summary>
        /// Unboxing casts do not widen: a stored int read here throws InvalidCastException.
        /// </summary>
        public long GetInt64(int i)
        {
            return (long)GetValue(i);
        }

        public string GetName(int i)
        {
            return _fieldNames[_result][i];
        }

        public int GetOrdinal(string name)
        {
            // Exact, case-sensitive match; an unknown name gives -1, which makes the name indexer
            // throw.
            return Array.IndexOf(_fieldNames[_result], name);
        }

        public string GetString(int i)
        {
            return (string)GetValue(i);
        }

        public object GetValue(int i)
        {
            // Throws before the first Read on a set, since the row cursor is still -1.
            return _data[_result][_index][i];
        }

        public int GetValues(object[] values)
        {
            // Copies no more than the caller's array holds; a 3-column row into a 5-slot array
            // fills 3 and returns 3.
            var count = Math.Min(values.Length, FieldCount);
            Array.Copy(_data[_result][_index], values, count);
            return count;
        }

        public bool IsDBNull(int i)
        {
            // DBNull.Value is a singleton, so a reference comparison detects null cells.
            return GetValue(i) == DBNull.Value;
        }

        public object this[string name] => GetValue(GetOrdinal(name));

        public object this[int i] => GetValue(i);

        /// <summary>
        /// One list of rows per result set, each row an array in column order.
        /// </summary>
        private readonly IList<IList<object[]>> _data;
        private readonly IList<string[]> _fieldNames;
        /// <summary>
        /// _result indexes the current result set, and _index the current row in it, -1 before the
        /// first Read.
        /// </summary>
        private int _result;
        private int _index;
    }
}
