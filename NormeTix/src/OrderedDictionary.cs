/*
 * Keeps items in insertion order and also looks them up by a key that a delegate supplied to the
 * constructor extracts from each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NormeTix
{
    public class OrderedDictionary<TKey, T> : KeyedCollection<TKey, T>
    {
        private readonly Func<T,TKey> _getKey;

        public OrderedDictionary(Func<T, TKey> getKey)
        {
            _getKey = getKey;
        }
        protected override TKey GetKeyForItem(T item)
        {
            return _getKey(item);
        }

        public bool ContainsKey(TKey key) {
            // KeyedCollection creates its lookup Dictionary only once items are added. Until then
            // it is null, and this returns false.
            return Dictionary?.ContainsKey(key) ?? false;
        }

        public ICollection<T> Values {
            // Read from the internal lookup dictionary, not the ordered item list. Before the
            // first add, this returns an empty collection.
            get => Dictionary?.Values ?? new Dictionary<TKey, T>().Values;
        }
    }
}
