/*
 * Adds convenience operations to any IDictionary: insert with optional overwrite, lookup with a
 * fallback value, get-or-create, lookup-then-act, and appending to a per-key queue. Each method
 * checks with ContainsKey or TryGetValue before it writes, so none of them adds a key that is
 * already present.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Extensions
{
    public static class IDictionaryExtensions
    {
        #region Methods

        public static bool TryAdd<TKey, TItem>(
            this IDictionary<TKey, TItem> dictionary,
            TKey key,
            TItem item,
            bool overwrite = false)
        {
            // Returns true when the item was stored, either as a new entry or by overwriting.
            // Returns false only when the key already exists and overwrite is off.
            if (dictionary.ContainsKey(key))
            {
                if (overwrite)
                {
                    dictionary[key] = item;
                    return true;
                }

                return false;
            }

            dictionary.Add(key, item);

            return true;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary,
            TKey key,
            TValue defaultValue = default(TValue))
        {
            TValue value;

            if (dictionary.TryGetValue(key, out value))
                return value;

            return defaultValue;
        }

        public static TValue GetValueOrAdd<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary,
            TKey key,
            Func<TValue> creator)
        {
            TValue output;
            // The creator runs only when the key is missing, so the new value is built only on a
            // miss and is stored for later calls.
            if (!dictionary.TryGetValue(key, out output))
            {
                output = creator();
                dictionary.Add(key, output);
            }

            return output;
        }

        public static bool TryGetValueAndDo<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary,
            TKey key,
            Action<TValue> action)
        {
            // If IsNull() holds for the key, the method returns false without touching the
            // dictionary or running the action.
            if (key.IsNull()) return false;

            TValue val;

            if (dictionary.TryGetValue(key, out val))
            {
                action(val);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lets a dictionary of queues act as a multimap. The first value for a key creates that
        /// key's queue, and later values are enqueued behind it in arrival order. Keys for which
        /// IsNull() holds are dropped silently.
        /// </summary>
        public static void Add<TKey, TValue>(this IDictionary<TKey, Queue<TValue>> dictionary, TKey key, TValue value)
        {
            if (key.IsNull()) return;

            Queue<TValue> queue;

            if (!dictionary.TryGetValue(key, out queue))
            {
                queue = new Queue<TValue>();
                dictionary.Add(key, queue);
            }

            queue.Enqueue(value);
        }

        #endregion
    }
}
