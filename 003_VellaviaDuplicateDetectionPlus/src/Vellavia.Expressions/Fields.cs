/*
 * Holds named fields in a dictionary keyed by name and also resolves names by reflection on a
 * type, an object or a string-keyed dictionary. Reflection results are built on each call and are
 * not stored. A lookup by plain name returns null when the name is absent, while the type and
 * instance indexers throw KeyNotFoundException. Enumeration yields the stored field objects.
 * Removal only succeeds for the very field stored under a name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class Fields : IEnvironmentFields
    {
        private readonly IDictionary<string, IEnvironmentField> _fields;

        public Fields() : this(true)
        { }

        public Fields(bool caseSensitive)
        {
            // Uses invariant-culture comparers, so matching does not depend on the current
            // culture. With false, "Name" and "name" are the same key.
            _fields = new Dictionary<string, IEnvironmentField>(caseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase);
        }

        public bool TryGetValue(string name, out IEnvironmentField field) => _fields.TryGetValue(name, out field);

        public bool TryGetValue(Type type, string name, out IEnvironmentField field)
        {
            // Public properties only. The field is built with no target, as for a static property.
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
            // A string-to-object dictionary is read with its indexer, so this path never returns
            // false. The field's type then comes from the value, defaulting to object.
            if (instance is IDictionary<string, object> dictionary)
            {
                field = new DictionaryField<object>(name, dictionary[name]);
                return true;
            }

            var property = instance.GetType().GetProperty(name);
            if (property == null)
            {
                field = null;
                return false;
            }

            field = new ObjectField(instance, property);
            return true;
        }

        #region Implementation of IEnvironmentFields

        IEnvironmentField IEnvironmentFields.this[string name]
        {
            get 
            {
                TryGetValue(name, out var value);
                return value;
            }
        }

        public IEnvironmentField this[Type type, string name]
        {
            get
            {
                if (!TryGetValue(type, name, out var value))
                    throw new KeyNotFoundException();

                return value;
            }
        }

        public IEnvironmentField this[object instance, string name]
        {
            get
            {
                if (!TryGetValue(instance, name, out var value))
                    throw new KeyNotFoundException();

                return value;
            }
        }

        #endregion

        #region Implementation of IEnumerable<IEnvironmentField>

        /// <summary>
        /// Both enumerators yield the stored field objects in the dictionary's order.
        /// </summary>
        IEnumerator<IEnvironmentField> IEnumerable<IEnvironmentField>.GetEnumerator() => _fields.Values.GetEnumerator();

        #endregion

        public IEnumerator GetEnumerator() => _fields.Values.GetEnumerator();

        #region Implementation of ICollection<IEnvironmentField>

        /// <summary>
        /// Keyed by the field's own name, so adding a second field with the same name under the
        /// comparer throws.
        /// </summary>
        public void Add(IEnvironmentField item) => _fields.Add(item.Name, item);

        public void Clear() => _fields.Clear();

        public bool Contains(IEnvironmentField item)
        {
            // True only when the very same object is stored under that name; a different field
            // with an equal name does not count.
            if (!TryGetValue(item.Name, out var value))
                return false;

            return value == item;
        }

        public void CopyTo(IEnvironmentField[] array, int arrayIndex) => _fields.Values.CopyTo(array, arrayIndex);

        /// <summary>
        /// Goes through Contains, so a different field with a matching name is left in place and
        /// false is returned.
        /// </summary>
        public bool Remove(IEnvironmentField item) =>
            Contains(item) && _fields.Remove(item.Name);

        public int Count => _fields.Count;

        public bool IsReadOnly => false;

        #endregion

        #region Implementation of IList<IEnvironmentField>

        public int IndexOf(IEnvironmentField item) => throw new NotImplementedException();

        public void Insert(int index, IEnvironmentField item) => throw new NotImplementedException();

        public void RemoveAt(int index) => throw new NotImplementedException();

        IEnvironmentField IList<IEnvironmentField>.this[int index]
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        #endregion
    }
}
