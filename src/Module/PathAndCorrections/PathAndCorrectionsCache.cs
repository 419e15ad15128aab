/*
 * Bounded map from path-and-corrections keys to values that drops the oldest-added entry once
 * MaxCacheSize is exceeded. A side list records keys in insertion order. Add and the MaxCacheSize
 * setter keep that list and the dictionary in step, while lookups leave the order unchanged. Keys
 * match by byte contents through AbstractPathAndCorrectionsKey.EqualityComparer, so separate key
 * objects with equal bytes reach the same entry.
 */
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Module.PathAndCorrections
{
    public class PathAndCorrectionsCache<TKey, TValue> where TKey : AbstractPathAndCorrectionsKey
    {
        /// The default MaxCacheSize is 100
        public PathAndCorrectionsCache()
            : this(100)
        {
        }

        /// Initialize the cache with a size  MaxCacheSize.
        public PathAndCorrectionsCache(int maxCacheSize)
        {
            // Both collections are created before MaxCacheSize is assigned, because a size of 0 or
            // less makes the setter call Clear.
            this.mCache = new Dictionary<AbstractPathAndCorrectionsKey, TValue>(new AbstractPathAndCorrectionsKey.EqualityComparer());
            this.mLruKeys = new List<TKey>();
            this.MaxCacheSize = maxCacheSize;
        }

        public void Add(TKey key, TValue value)
        {
            // With a size of 0 the cache is disabled and Add stores nothing.
            if (this.mMaxCacheSize > 0)
            {
                if (this.mCache.ContainsKey(key))
                {
                    // Re-adding an existing key moves it to the newest end instead of listing it
                    // twice; the listed key is found with the cache's byte comparer.
                    this.mLruKeys.RemoveAll(listed => this.mCache.Comparer.Equals(listed, key));
                }

                this.mCache[key] = value;
                this.mLruKeys.Add(key);

                // Each Add grows the list by at most one, so removing the single oldest key
                // restores the limit. Example: with size 2, adding A, B and then C evicts A.
                if (this.mLruKeys.Count > this.MaxCacheSize)
                {
                    var key2 = this.mLruKeys[0];
                    this.mCache.Remove(key2);
                    this.mLruKeys.RemoveAt(0);
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            return this.mCache.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.mCache.TryGetValue(key, out value);
        }

        public void Clear()
        {
            this.mCache.Clear();
            this.mLruKeys.Clear();
        }

        public int Count
        {
            get
            {
                return this.mCache.Count;
            }
        }

        public int MaxCacheSize
        {
            get
            {
                return this.mMaxCacheSize;
            }

            set
            {
                // Zero or any negative size disables the cache and empties it.
                if (value <= 0)
                {
                    this.mMaxCacheSize = 0;
                    this.Clear();
                    return;
                }

                this.mMaxCacheSize = value;

                // Shrinking evicts from the oldest end until the count fits. Example: cutting 5
                // entries to a size of 3 drops the first two added.
                while (this.mLruKeys.Count > this.mMaxCacheSize)
                {
                    var key2 = this.mLruKeys[0];
                    this.mLruKeys.RemoveAt(0);
                    if (this.mCache.ContainsKey(key2))
                    {
                        this.mCache.Remove(key2);
                    }
                }
            }
        }

        private int mMaxCacheSize;

        private readonly Dictionary<AbstractPathAndCorrectionsKey, TValue> mCache;

        /// <summary>
        /// The oldest key is at index 0 and the newest at the end.
        /// </summary>
        private readonly List<TKey> mLruKeys;
    }
}
