/*
 * Bounds a key-value cache by pairing a dictionary from key to list node with a linked list
 * ordered by use, most recent at the front. Lookups move hits forward, and Add evicts from the
 * back, so every key must have exactly one node in the list.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Common.Collections
{
    /// <summary>
    /// A dictionary that keeps only the most recently used entries: when it is full, adding drops the least recently used one.
    /// </summary>
    [ComVisible(true)]
    public class MruDictionary<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage;

        public MruDictionary() : this(1000)
        {
        }

        public MruDictionary(int capacity)
        {
            _capacity = capacity;
            _entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
            _usage = new LinkedList<KeyValuePair<TKey, TValue>>();
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_entries.TryGetValue(key, out var node))
            {
                // Reusing the same node keeps the dictionary entry pointing at it while marking
                // the key as most recently used.
                _usage.Remove(node);
                _usage.AddFirst(node);
                value = node.Value.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        public void Add(TKey key, TValue value)
        {
            if (_entries.TryGetValue(key, out var existing))
            {
                _usage.Remove(existing);
            }
            else if (_entries.Count >= _capacity)
            {
                // The key is removed first, while Last still holds it, and then its node; with
                // capacity 2, adding A and B, reading A, then adding C evicts B.
                _entries.Remove(_usage.Last.Value.Key);
                _usage.RemoveLast();
            }

            _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
