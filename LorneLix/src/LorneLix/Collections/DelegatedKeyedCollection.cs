/*
 * Holds items keyed by a delegate passed at construction. Adding through the enumerable
 * constructor or InsertOrReplace replaces any item with an equal key instead of throwing. Lookups
 * check Contains before indexing, and the indexer wraps lookup failures with the key in the
 * message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LorneLix.Collections
{
    public class DelegatedKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
    {
        /// <summary>
        /// The base class calls this delegate through GetKeyForItem on every add and key lookup.
        /// </summary>
        private readonly Func<TItem, TKey> GetKeyForItemImplementation;
        
        public DelegatedKeyedCollection(Func<TItem, TKey> extractionFunction)
        {
            this.GetKeyForItemImplementation = extractionFunction;
        }
        
        public DelegatedKeyedCollection(IEnumerable<TItem> items, Func<TItem, TKey> extractionFunction)
        {
            GetKeyForItemImplementation = extractionFunction;
            
            // When two items share a key, the later one replaces the earlier, so the last one
            // wins.
            foreach (var item in items)
            {
                var key = extractionFunction(item);
                InsertOrReplace(key, item);
            }
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return this.GetKeyForItemImplementation(item);
        }

        public bool TryGetValue(TKey key, out TItem item)
        {
            item = default;
            
            // Checking first means a missing key returns false instead of reaching the throwing
            // indexer.
            if (! this.Contains(key))
            {
                return false;
            }

            item = this[key];
            
            return true;
        }

        public bool ContainsItemWithSameKey(TItem item)
        {
            return this.Contains(key: this.GetKeyForItem(item: item));
        }
        
        public void InsertOrReplace(TItem item)
        {
            var key = this.GetKeyForItem(item: item);
            
            this.InsertOrReplace(key, item);
        }

        /// <summary>
        /// Removing first avoids Add's duplicate-key exception, but the replacement moves to the
        /// end of the order.
        /// </summary>
        private void InsertOrReplace(TKey key, TItem item)
        {
            if (this.Contains(key))
            {
                this.Remove(key);
            }
            
            this.Add(item);
        }

        public new TItem this[TKey key]
        {
            get
            {
                // A missing key surfaces as an ArgumentException naming the key, with the original
                // error inside.
                try
                {
                    return base[key];
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(message: $"While getting: {key}", innerException: ex);
                }
            }
        }
    }
}
