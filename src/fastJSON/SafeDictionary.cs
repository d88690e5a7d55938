/*
 * Thread-safe wrapper that runs every read and write of an inner Dictionary under one private
 * lock, so callers on different threads never touch it concurrently.
 */
using System.Collections.Generic;

namespace fastJSON
{
    public sealed class SafeDictionary<TKey, TValue>
    {
        /// <summary>
        /// Private lock object, so outside code cannot lock on it.
        /// </summary>
        private readonly object _Padlock = new object();
        private readonly Dictionary<TKey, TValue> _Dictionary;

        public SafeDictionary(int capacity)
        {
            this._Dictionary = new Dictionary<TKey, TValue>(capacity);
        }

        public SafeDictionary()
        {
            this._Dictionary = new Dictionary<TKey, TValue>();
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this._Padlock)
            {
                return this._Dictionary.TryGetValue(key, out value);
            }
        }

        public int Count
        {
            get
            {
                lock (this._Padlock)
                {
                    return this._Dictionary.Count;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (this._Padlock)
                {
                    // A missing key throws just as the plain Dictionary indexer does.
                    return this._Dictionary[key];
                }
            }
            set
            {
                lock (this._Padlock)
                {
                    // Overwrites any existing value, unlike Add.
                    this._Dictionary[key] = value;
                }
            }
        }

        /// <summary>
        /// Duplicate keys are ignored without error, so the first value added stays.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            lock (this._Padlock)
            {
                if (this._Dictionary.ContainsKey(key) == false)
                    this._Dictionary.Add(key, value);
            }
        }
    }
}
