/*
 * Defines a keyed cache that builds composite keys, returns cached values or fetches and stores
 * fresh ones, and removes entries one by one or all at once.
 */
using System;
using System.Threading.Tasks;

namespace RenraLin.Cache.Abstractions
{
    public interface ICacheService
    {
        string BuildKey(params string[] values);

        Task<T> GetAsync<T>(string key, Func<Task<T>> dataToCache = null, bool forceRefresh = false, TimeSpan? expireIn = null);

        Task<T> GetAsync<T>(string key, Func<Task<T>> dataToCache, bool forceRefresh, Func<T, Task<TimeSpan?>> expireIn);

        void ClearAll();

        void Clear(params string[] keys);
    }
}
