/*
 * Exposes two kinds of expression environment, each with a fresh default function set: one over a
 * data reader's current row and one over a string-keyed dictionary. The reader environment creates
 * one field object per column up front. All of those fields read from a single value array that
 * Read refills, so a caller must call Read before the fields hold a row, and every field moves to
 * the next row together. The dictionary environment makes a new field wrapper on each lookup or
 * enumeration. Both environments resolve type and instance lookups through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class DataReaderExpressionEnvironment : IExpressionEnvironment
    {
        public DataReaderExpressionEnvironment(IDataReader reader)
        {
            Fields = new DataReaderEnvironmentFields(reader);
            Functions = new Functions();
        }

        public IEnvironmentFields Fields { get; }
        public IEnvironmentFunctions Functions { get; }
        /// <summary>
        /// Advances the reader and caches the new row. Returns false once the reader is exhausted,
        /// and the cached values from the last row stay in place.
        /// </summary>
        public bool Read() => ((DataReaderEnvironmentFields)Fields).Read();

        private class DataReaderEnvironmentFields : Fields
        {
            private readonly IDataReader _reader;
            /// <summary>
            /// One slot per column, shared by every field object. The slots are all null until the
            /// first Read, so Value returns null before then.
            /// </summary>
            private readonly object[] _values;
            public DataReaderEnvironmentFields(IDataReader reader)
                : base(false)
            {
                _reader = reader;
                _values = new object[_reader.FieldCount];

                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // The base collection was built case-insensitive, so column names that differ
                    // only by case make this Add throw on the duplicate key.
                    Add(new DataReaderEnvironmentField(this, i));
                }
            }

            public bool Read()
            {
                if (!_reader.Read())
                    return false;

                // Copies the whole row in one call, so each later Value read is an array lookup
                // rather than a reader call. Database nulls arrive here as DBNull.
                _reader.GetValues(_values);
                return true;
            }

            private class DataReaderEnvironmentField : IEnvironmentField
            {
                private readonly int _index;
                private readonly DataReaderEnvironmentFields _fields;

                public DataReaderEnvironmentField(DataReaderEnvironmentFields fields, int index)
                {
                    _index = index;
                    _fields = fields;
                }

                /// <summary>
                /// Type and name are asked of the reader on each access rather than stored.
                /// </summary>
                public Type FieldType => _fields._reader.GetFieldType(_index);

                public string Name => _fields._reader.GetName(_index);

                public object Value
                {
                    get
                    {
                        var value = _fields._values[_index];
                        // DBNull is turned into null so expressions see a single kind of null. For
                        // example, a NULL in column 2 yields null from that column's field.
                        if (value != DBNull.Value)
                            return value;

                        return null;
                    }
                }
            }
        }
    }

    [ComVisible(true)]
    public class DictionaryExpressionEnvironment<TValue> : IExpressionEnvironment
    {
        public DictionaryExpressionEnvironment(IDictionary<string, TValue> dictionary)
        {
            Fields = new DictionaryEnvironmentFields(dictionary);
            Functions = new Functions();
        }

        public IEnvironmentFields Fields { get; }
        public IEnvironmentFunctions Functions { get; }

        /// <summary>
        /// Live view over the caller's dictionary: adds, removes and clears change that dictionary
        /// directly.
        /// </summary>
        private class DictionaryEnvironmentFields : IEnvironmentFields
        {
            private readonly IDictionary<string, TValue> _dictionary;

            public DictionaryEnvironmentFields(IDictionary<string, TValue> dictionary)
            {
                _dictionary = dictionary;
            }

            public IEnumerator<IEnvironmentField> GetEnumerator()
            {
                foreach (var kvp in _dictionary)
                {
                    // Builds a new wrapper for each entry on every enumeration, so the same key
                    // yields distinct field objects across calls.
                    yield return new DictionaryField<TValue>(kvp.Key, kvp.Value);
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            /// <summary>
            /// The field's value is cast to TValue, so a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public void Add(IEnvironmentField item) => _dictionary.Add(item.Name, (TValue)item.Value);

            public void Clear() => _dictionary.Clear();

            /// <summary>
            /// Matches on name only; the field's value is not compared.
            /// </summary>
            public bool Contains(IEnvironmentField item) => _dictionary.ContainsKey(item.Name);

            public void CopyTo(IEnvironmentField[] array, int arrayIndex)
            {
                foreach (var item in this)
                {
                    array[arrayIndex++] = item;
                }
            }

            public bool Remove(IEnvironmentField item) => _dictionary.Remove(item.Name);

            public int Count => _dictionary.Count;
            public bool IsReadOnly => _dictionary.IsReadOnly;

            public int IndexOf(IEnvironmentField item) => throw new NotImplementedException();

            /// <summary>
            /// The index is ignored and the field is added by name.
            /// </summary>
            public void Insert(int index, IEnvironmentField item) => Add(item);

            public void RemoveAt(int index) => throw new NotImplementedException();

            IEnvironmentField IList<IEnvironmentField>.this[int index]
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }

            IEnvironmentField IEnvironmentFields.this[string name]
            {
                get
                {
                    // A missing name gives null here, whereas the type and instance indexers throw
                    // KeyNotFoundException.
                    TryGetValue(name, out var value);
                    return value;
                }
            }

            IEnvironmentField IEnvironmentFields.this[Type type, string name]
            {
                get
                {
                    if(!TryGetValue(type, name, out var value))
                        throw new KeyNotFoundException();

                    return value;
                }
            }

            IEnvironmentField IEnvironmentFields.this[object instance, string name]
            {
                get
                {
                    if (!TryGetValue(instance, name, out var value))
                        throw new KeyNotFoundException();

                    return value;
                }
            }

            public bool TryGetValue(string name, out IEnvironmentField field)
            {
                if (!_dictionary.TryGetValue(name, out var value))
                {
                    field = null;
                    return false;
                }

                field = new DictionaryField<TValue>(name, value);
                return true;
            }

            public bool TryGetValue(Type type, string name, out IEnvironmentField field)
            {
                // Only public properties are found. The field is built with no target, so its
                // value is read as from a static property.
                var property = type.GetProperty(name);
                if (property == null)
                {
                    field = null;
                    return false;
                }

                field = new ObjectField(null, property);
                return true;
            }

            public bool TryGetValue(object instance, string name, out IEnvironmentField field)
            {
                // A string-to-object dictionary is read with its indexer, so the name is not
                // checked first and this path never returns false.
                if (instance is IDictionary<string, object> dictionary)
                {
                    field = new DictionaryField<TValue>(name, dictionary[name]);
                    return true;
                }

                // Otherwise the instance's public property of that name is bound to the instance
                // itself.
                var property = instance.GetType().GetProperty(name);
                if (property == null)
                {
                    field = null;
                    return false;
                }

                field = new ObjectField(instance, property);
                return true;
            }
        }
    }

    internal class DictionaryField<TValue> : IEnvironmentField
    {
        public DictionaryField(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
        /// <summary>
        /// The type comes from the value at hand and falls back to TValue when the value is null.
        /// For example, with TValue object, a value of 5 gives Int32 and null gives Object.
        /// </summary>
        public Type FieldType => Value?.GetType() ?? typeof(TValue);
    }
}
