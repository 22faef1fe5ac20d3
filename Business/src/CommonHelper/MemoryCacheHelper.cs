/*
 * Wraps the process-wide MemoryCache.Default in two lazily created singletons that differ only in
 * sliding expiration: 30 minutes for Instance and 5 minutes for Instance5Minute. Both write to the
 * same underlying cache, so a key set through one is visible through the other, and the entry
 * keeps the expiration of whichever instance stored it last. Creation uses double-checked locking
 * on the volatile fields with one shared lock.
 */
using System;
using System.Runtime.Caching;

namespace Business.CommonHelper
{
    public sealed class MemoryCacheHelper
    {
        private static object syncRoot = new Object();
        private ObjectCache cache = null;
        private CacheItemPolicy cachePolicy = null;
        private static volatile MemoryCacheHelper instance = null;
        private static volatile MemoryCacheHelper instance5Minute = null;

        private MemoryCacheHelper(int minute)
        {
            cache = MemoryCache.Default;
            cachePolicy = new CacheItemPolicy();
            cachePolicy.SlidingExpiration = TimeSpan.FromMinutes(minute);
        }
        public static MemoryCacheHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new MemoryCacheHelper(30);
                    }
                }

                return instance;
            }
        }

        public static MemoryCacheHelper Instance5Minute
        {
            get
            {
                if (instance5Minute == null)
                {
                    lock (syncRoot)
                    {
                        if (instance5Minute == null)
                            instance5Minute = new MemoryCacheHelper(5);
                    }
                }

                return instance5Minute;
            }
        }

        public T GetItem<T>(string key)
        {
            // A missing key yields null after the cast. For a value type T, that null throws. A
            // stored value of another type throws InvalidCastException.
            return (T)cache[key];
        }

        public void SetItem(string key, object value)
        {
            // Set replaces any existing entry with the same key and restarts its sliding window.
            cache.Set(key, value, cachePolicy);
        }

        public void RemoveItem(string key)
        {
            if (cache.Contains(key))
            {
                cache.Remove(key);
            }
        }
    }
}
