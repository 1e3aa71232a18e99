/*
 * Caches entities by id, by unique id or id, or by custom key, each key lookup taking a callback
 * for values not in the cache. Custom-key lookups come in async and sync forms and take plain or
 * per-action cache links. Entries can be cleared per id, per unique id and id, by age in minutes
 * (60 by default) or all at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ICacheService
    {
        Task<T> GetByUniqueIdOrId<T>(string uniqueId, int id) where T : class, ITableUploadable, new();
        Task<T> GetById<T>(int id) where T : class, new();
        Task<T> GetById<T>(int id, Func<Task<T>> getNotCached);
        Task<T> GetByCustomKeyAsync<T>(string key, Func<Task<T>> getNotCached, List<CacheLink> cacheLinks);
        Task<T> GetByCustomKeyAsync<T>(string key, Func<Task<T>> getNotCached, List<CacheLinkByAction<T>> cacheLinks);
        T GetByCustomKey<T>(string key, Func<T> getNotCached, List<CacheLink> cacheLinks);
        T GetByCustomKey<T>(string key, Func<T> getNotCached, List<CacheLinkByAction<T>> cacheLinks);

        List<T> GetAllCached<T>() where T : class, new();
        void CacheForId<T>(int id, T item) where T : class, new();
        void ClearForId<T>(int id);
        void ClearForUniqueIdAndId<T>(string uniqueId, int id);
        void ClearStale(int clearOlderThanMinutes = 60);
        void ClearCache();
    }
}
