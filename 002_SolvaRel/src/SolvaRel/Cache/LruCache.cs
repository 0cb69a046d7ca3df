/*
 * Fixed-capacity map that evicts its least recently used entry. The dictionary finds a key's list
 * node directly, and the list keeps the order with the least recent entry first. Lookups and
 * re-adds move an entry to the end.
 */
using System.Collections.Generic;

namespace SolvaRel.Cache
{
    internal class LruCache<TK, TV>
    {
        private readonly int _capacity;
        private readonly Dictionary<TK, LinkedListNode<KeyValuePair<TK, TV>>> _cache =
            new Dictionary<TK, LinkedListNode<KeyValuePair<TK, TV>>>();

        private readonly LinkedList<KeyValuePair<TK, TV>> _lru = new LinkedList<KeyValuePair<TK, TV>>();
        /// <summary>
        /// Lets subclasses enumerate entries in recency order.
        /// </summary>
        protected LinkedList<KeyValuePair<TK, TV>> Lru => _lru;
        public LruCache(int capacity)
        {
            _capacity = capacity;
        }

        public bool TryGet(TK key, out TV value)
        {
            value = default;

            if (!_cache.TryGetValue(key, out var node))
                return false;

            value = node.Value.Value;
            _lru.Remove(node);
            _lru.AddLast(node);
            return true;
        }

        public void Add(TK key, TV value)
        {
            // An existing key gets its value replaced and moves to the end; the count is
            // unchanged, so nothing is evicted.
            if (_cache.TryGetValue(key, out var oldValue))
            {
                oldValue.Value = new KeyValuePair<TK, TV>(oldValue.Value.Key, value);
                _lru.Remove(oldValue);
                _lru.AddLast(oldValue);
                return;
            }

            // With a capacity of 2, adding A and B, reading A, then adding C evicts B. A capacity
            // of zero or less still keeps one entry, because an empty list is never trimmed.
            if (_cache.Count >= _capacity && _lru.Count > 0)
                RemoveFirst();

            var cacheItem = new KeyValuePair<TK, TV>(key, value);
            var node = new LinkedListNode<KeyValuePair<TK, TV>>(cacheItem);
            _lru.AddLast(node);
            _cache.Add(key, node);
        }

        public void Remove(TK key)
        {
            if (!_cache.TryGetValue(key, out var node)) return;
            _lru.Remove(node);
            _cache.Remove(key);
        }

        private void RemoveFirst()
        {
            // Remove from LRUPriority
            var node = _lru.First;
            _lru.RemoveFirst();

            // Remove from cache
            _cache.Remove(node.Value.Key);
        }
    }
}
