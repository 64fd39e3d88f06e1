/*
 * Exposes the public properties of one object as a dictionary keyed by property name. Values are
 * read from the object each time they are requested. The key set is fixed at construction: adding,
 * removing and clearing throw NotSupportedException. Assigning through the indexer writes the
 * property on the wrapped object.
 */
namespace Vellavia.Utilities.Reflection {
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;
   using System.Runtime.InteropServices;


   [ComVisible(true)]
   public class PropertyDictionary : IDictionary<string, object>, ICollection<KeyValuePair<string, object>>, IEnumerable {
      private readonly object _obj;
      /// <summary>
      /// Taken once from the runtime type of obj, so obj must not be null. Lookups scan this array
      /// linearly, comparing names case-sensitively.
      /// </summary>
      private readonly PropertyInfo[] _props;

      public PropertyDictionary(object obj) {
         _obj = obj;
         _props = obj.GetType().GetProperties();
      }

      public void Add(string key, object value) {
         throw new NotSupportedException();
      }

      public bool ContainsKey(string key) {
         return _props.Any(prop => {
            return prop.Name == key;
         });
      }

      public ICollection<string> Keys {
         get {
            // Keys and Values return array snapshots; Values reads every property at the moment of
            // the call.
            return _props.Select(prop => {
               return prop.Name;
            })
            .ToArray();
         }
      }

      public bool Remove(string key) {
         throw new NotSupportedException();
      }

      private PropertyInfo GetProperty(string key) {
         return _props.Where(p => p.Name == key).FirstOrDefault();
      }

      public bool TryGetValue(string key, out object value) {
         var prop = GetProperty(key);
         if (prop == null) {
            value = null;
            return false;
         }

         value = prop.GetValue(_obj, null);
         return true;
      }

      public ICollection<object> Values {
         get {
            return _props.Select(prop => {
               return prop.GetValue(_obj, null);
            })
            .ToArray();
         }
      }

      /// <summary>
      /// Unknown keys throw IndexOutOfRangeException rather than KeyNotFoundException, both for
      /// reading and for writing.
      /// </summary>
      public object this[string key] {
         get {
            object value;
            if (TryGetValue(key, out value)) {
               return value;
            }
            throw new IndexOutOfRangeException();
         }
         set {
            var p = GetProperty(key);
            if (p != null) {
               p.SetValue(_obj, value, null);
            } else {
               throw new IndexOutOfRangeException();
            }
         }
      }

      public void Add(KeyValuePair<string, object> item) {
         throw new NotSupportedException();
      }

      public void Clear() {
         throw new NotSupportedException();
      }

      public bool Contains(KeyValuePair<string, object> item) {
         object value;
         if (!TryGetValue(item.Key, out value)) return false;
         return object.Equals(value, item.Value);
      }

      /// <summary>
      /// Writes Count entries in property order, starting at arrayIndex, and does no bounds check
      /// of its own.
      /// </summary>
      public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {
         for (int i = 0; i < Count; i++) {
            array[arrayIndex + i] = new KeyValuePair<string, object>(_props[i].Name, _props[i].GetValue(_obj, null));
         }
      }

      public int Count {
         get { return _props.Length; }
      }

      /// <summary>
      /// Reports false because values can change through the indexer, even though the key set
      /// cannot.
      /// </summary>
      public bool IsReadOnly {
         get { return false; }
      }

      public bool Remove(KeyValuePair<string, object> item) {
         throw new NotSupportedException();
      }

      /// <summary>
      /// Each value is read only when the enumeration reaches it.
      /// </summary>
      public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
         foreach (var prop in _props) {
            yield return new KeyValuePair<string, object>(prop.Name, prop.GetValue(_obj, null));
         }
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return GetEnumerator();
      }
   }
}
