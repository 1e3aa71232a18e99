/*
 * Keeps an in-memory cache of items per runtime type, looked up by integer id, by unique id, or by
 * a caller-chosen string key. On a miss it calls a repository from the MvvmCross IoC container or
 * a loader the caller supplies. CacheService holds one TableCache per type and creates it on first
 * lookup or store. Custom-key entries can record links to other types' ids or unique ids, so
 * clearing an item of type X also drops, in every table that linked to X, the custom entries tied
 * to that id. Stale entries are purged by last-read time only when ClearStale is called.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using MvvmCross;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Services
{
	public class CacheService : ICacheService
	{
		/// <summary>
		/// Keyed by exact runtime type, so a derived type gets its own table separate from its base
		/// type.
		/// </summary>
		readonly ConcurrentDictionary<Type, ITableCache> _cachedTables = new ConcurrentDictionary<Type, ITableCache>();

		public async Task<T> GetByUniqueIdOrId<T>(string uniqueId, int id) where T : class, ITableUploadable, new()
		{
			// Attempt to get table, or create it if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
			{
				tableCache = new TableCache<T>();
				_cachedTables[typeof(T)] = tableCache;
			}

			// Tables are stored under typeof(T) as TableCache<T>, so this cast matches the table
			// just found or created.
			if (tableCache is TableCache<T> typedTableCache)
				return await typedTableCache.GetByUniqueIdOrId<T>(uniqueId, id);

			// Default retrieval from repository
			return await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<T>>().FindByUniqueIdOrId<T>(uniqueId, id);
		}

		public async Task<T> GetById<T>(int id) where T : class, new()
		{
			// The default loader resolves IReadableRepositoryAsync<T> from the IoC container on
			// each miss and captures id.
			return await GetById<T>(id, () => Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<T>>().FindAsync(id));
		}

		public async Task<T> GetById<T>(int id, Func<Task<T>> getNotCached)
		{
			// Attempt to get table, or create it if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
			{
				tableCache = new TableCache<T>();
				_cachedTables[typeof(T)] = tableCache;
			}

			if (tableCache is TableCache<T> typedTableCache)
				return await typedTableCache.GetById(id, getNotCached);

			// Fall back to uncached retrieval
			return await getNotCached();
		}

		public async Task<T> GetByCustomKeyAsync<T>(string key, Func<Task<T>> getNotCached, List<CacheLink> cacheLinks)
		{
			// Turns fixed CacheLink values into CacheLinkByAction delegates that ignore the item
			// and return the stored constant. A null LinkId or LinkUniqueId becomes a null
			// delegate, which SetLinks skips, and a null cacheLinks list stays null.
			return await GetByCustomKeyAsync(key, getNotCached, cacheLinks?.Select(cacheLink => new CacheLinkByAction<T>
			{
				LinkType = cacheLink.LinkType,
				GetLinkId = cacheLink.LinkId.HasValue ? _ => cacheLink.LinkId.Value : (Func<T, int>)null,
				GetLinkUniqueId = cacheLink.LinkUniqueId != null ? _ => cacheLink.LinkUniqueId : (Func<T, string>)null,
			}).ToList());
		}

		public async Task<T> GetByCustomKeyAsync<T>(string key, Func<Task<T>> getNotCached, List<CacheLinkByAction<T>> cacheLinks)
		{
			// Attempt to get table, or create it if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
			{
				tableCache = new TableCache<T>();
				_cachedTables[typeof(T)] = tableCache;
			}

			// A null or empty key bypasses the cache, so getNotCached runs on every call, though
			// the table is still created.
			if (tableCache is TableCache<T> typedTableCache && !key.IsNullOrEmpty())
				return await typedTableCache.GetByCustomKey(key, getNotCached, cacheLinks);

			// Fall back to uncached retrieval
			return await getNotCached();
		}

		public T GetByCustomKey<T>(string key, Func<T> getNotCached, List<CacheLink> cacheLinks)
		{
			// Same conversion as the async overload, for a synchronous loader.
			return GetByCustomKey(key, getNotCached, cacheLinks?.Select(cacheLink => new CacheLinkByAction<T>
			{
				LinkType = cacheLink.LinkType,
				GetLinkId = cacheLink.LinkId.HasValue ? _ => cacheLink.LinkId.Value : (Func<T, int>)null,
				GetLinkUniqueId = cacheLink.LinkUniqueId != null ? _ => cacheLink.LinkUniqueId : (Func<T, string>)null,
			}).ToList());
		}

		public T GetByCustomKey<T>(string key, Func<T> getNotCached, List<CacheLinkByAction<T>> cacheLinks)
		{
			// Attempt to get table, or create it if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
			{
				tableCache = new TableCache<T>();
				_cachedTables[typeof(T)] = tableCache;
			}

			if (tableCache is TableCache<T> typedTableCache && !key.IsNullOrEmpty())
				return typedTableCache.GetByCustomKey(key, getNotCached, cacheLinks);

			// Fall back to uncached retrieval
			return getNotCached();
		}

		/// <summary>
		/// Returns only custom-key entries, because TableCache.GetAll reads _customCache alone. An
		/// unknown type yields an empty list and creates no table.
		/// </summary>
		public List<T> GetAllCached<T>() where T : class, new()
		{
			// Attempt to get table, or return an empty list if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
				return new List<T>();

			if (tableCache is TableCache<T> typedTableCache)
				return typedTableCache.GetAll();

			return new List<T>();
		}

		/// <summary>
		/// Overwrites any entry for this id and starts a fresh LastRead. Unlike GetById, there is
		/// no id &gt; 0 check.
		/// </summary>
		public void CacheForId<T>(int id, T item) where T : class, new()
		{
			// Attempt to get table, or create it if it does not exist
			if (!_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
			{
				tableCache = new TableCache<T>();
				_cachedTables[typeof(T)] = tableCache;
			}

			if (tableCache is TableCache<T> typedTableCache)
				typedTableCache.CacheForId(id, item);
		}

		/// <summary>
		/// First removes the id entry from T's own table, leaving its unique-id entry in place.
		/// Then it visits every table that recorded a link to type T and drops the custom entries
		/// linked to this id. Example: a table holding key "k" with link (typeof(T), 5) loses "k"
		/// after ClearForId&lt;T&gt;(5).
		/// </summary>
		public void ClearForId<T>(int id)
		{
			// Clear the item from its own table, if the table exists
			if (_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
				tableCache.ClearForId(id);

			// LinkedTypes comes from reverse-lookup keys, which are never removed, so a table
			// keeps matching here after its linked entries are gone.
			foreach (var cachedTable in _cachedTables.Values.Where(tc => tc.LinkedTypes.Contains(typeof(T))))
				cachedTable.ClearForLinkedId<T>(id);
		}

		/// <summary>
		/// Like ClearForId, but it also removes the unique-id entry and unique-id links. With an
		/// empty uniqueId, only the id parts run.
		/// </summary>
		public void ClearForUniqueIdAndId<T>(string uniqueId, int id)
		{
			// Clear the item from its own table, if the table exists
			if (_cachedTables.TryGetValue(typeof(T), out ITableCache tableCache))
				tableCache.ClearForUniqueIdAndId(uniqueId, id);

			foreach (var cachedTable in _cachedTables.Values.Where(tc => tc.LinkedTypes.Contains(typeof(T))))
			{
				cachedTable.ClearForLinkedId<T>(id);
				if (!uniqueId.IsNullOrEmpty())
					cachedTable.ClearForLinkedUniqueId<T>(uniqueId);
			}
		}

		public void ClearStale(int clearOlderThanMinutes = 60)
		{
			// Clear all items that have not been accessed in the specified amount of time
			_cachedTables.Values.AsParallel().ForAll(tableCache => tableCache.ClearStale(clearOlderThanMinutes));
		}

		public void ClearCache()
		{
			// Drops every table together with its links, and later calls build fresh tables.
			_cachedTables.Clear();
		}

		/// <summary>
		/// Non-generic view, so CacheService can scan and clear tables without knowing their item
		/// type.
		/// </summary>
		interface ITableCache
		{
			void ClearStale(int clearOlderThanMinutes = 60);
			void ClearForId(int id);
			void ClearForUniqueIdAndId(string uniqueId, int id);

			/// <summary>
			/// The type parameter names the linked type, not the table's own item type.
			/// </summary>
			void ClearForLinkedId<T>(int id);
			void ClearForLinkedUniqueId<T>(string uniqueId);

			IEnumerable<Type> LinkedTypes { get; }
		}

		/// <summary>
		/// Three separate indexes over items of type T, plus reverse lookups from a linked type and
		/// id to custom keys.
		/// </summary>
		class TableCache<T> : ITableCache
		{
			readonly ConcurrentDictionary<int, CachedItem> _idCache = new ConcurrentDictionary<int, CachedItem>();
			readonly ConcurrentDictionary<string, CachedItem> _uniqueIdCache = new ConcurrentDictionary<string, CachedItem>();
			readonly ConcurrentDictionary<string, CachedItem> _customCache = new ConcurrentDictionary<string, CachedItem>();
			/// <summary>
			/// Maps linked type, then linked id, to the custom keys whose entries linked there. The
			/// inner lists are plain List&lt;string&gt; guarded by lock.
			/// </summary>
			readonly ConcurrentDictionary<Type, ConcurrentDictionary<int, List<string>>> _linkedIdReverseLookup = new ConcurrentDictionary<Type, ConcurrentDictionary<int, List<string>>>();
			/// <summary>
			/// Same shape as the id lookup, but keyed by linked unique id.
			/// </summary>
			readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, List<string>>> _linkedUniqueIdReverseLookup = new ConcurrentDictionary<Type, ConcurrentDictionary<string, List<string>>>();

			public async Task<T> GetById(int id, Func<Task<T>> getNotCached)
			{
				if (_idCache.TryGetValue(id, out CachedItem cachedItem))
				{
					cachedItem.LastRead = DateTime.UtcNow;
					return cachedItem.Item;
				}

				var value = await getNotCached();

				// Null results and ids of zero or less are never cached, so for them the loader
				// runs again on every call.
				if (value != null && id > 0)
					_idCache[id] = new CachedItem { Item = value };

				return value;
			}

			/// <summary>
			/// U is the concrete ITableUploadable type, which exposes UniqueID and selects the
			/// repository. CacheService passes U = T.
			/// </summary>
			public async Task<T> GetByUniqueIdOrId<U>(string uniqueId, int id) where U : class, T, ITableUploadable, new()
			{
				// An empty uniqueId skips straight to the id lookup.
				if (!uniqueId.IsNullOrEmpty() && _uniqueIdCache.TryGetValue(uniqueId, out CachedItem cachedItem))
				{
					cachedItem.LastRead = DateTime.UtcNow;
					return cachedItem.Item;
				}

				if (_idCache.TryGetValue(id, out cachedItem))
				{
					// On an id hit, the same CachedItem is also indexed under its UniqueID, so
					// later unique-id lookups avoid the repository.
					if (cachedItem.Item is U cachedU && !cachedU.UniqueID.IsNullOrEmpty())
						_uniqueIdCache[cachedU.UniqueID] = cachedItem;

					cachedItem.LastRead = DateTime.UtcNow;
					return cachedItem.Item;
				}

				// After misses on both indexes, the repository for U is resolved from the IoC
				// container and queried.
				var value = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<U>>().FindByUniqueIdOrId<U>(uniqueId, id);

				if (value != null)
				{
					// One CachedItem is shared by both indexes, so a read through either one
					// refreshes LastRead for both.
					var newCachedItem = new CachedItem { Item = value };
					if (id > 0)
						_idCache[id] = newCachedItem;
					if (!value.UniqueID.IsNullOrEmpty())
						_uniqueIdCache[value.UniqueID] = newCachedItem;
				}

				return value;
			}

			public async Task<T> GetByCustomKey(string key, Func<Task<T>> getNotCached, List<CacheLinkByAction<T>> cacheLinks)
			{
				if (_customCache.TryGetValue(key, out CachedItem cachedItem))
				{
					cachedItem.LastRead = DateTime.UtcNow;
					// Links are merged even on a hit, so a later call with new links adds them to
					// the reverse lookups for the existing key.
					SetLinks(cachedItem, key, cacheLinks);
					return cachedItem.Item;
				}

				var value = await getNotCached();
				if (value != null)
				{
					var newCachedItem = new CachedItem { Item = value };
					// A null result is not cached, so the loader runs again next time.
					_customCache[key] = newCachedItem;
					SetLinks(newCachedItem, key, cacheLinks);
				}

				return value;
			}

			public T GetByCustomKey(string key, Func<T> getNotCached, List<CacheLinkByAction<T>> cacheLinks)
			{
				if (_customCache.TryGetValue(key, out CachedItem cachedItem))
				{
					cachedItem.LastRead = DateTime.UtcNow;
					SetLinks(cachedItem, key, cacheLinks);
					return cachedItem.Item;
				}

				var value = getNotCached();
				if (value != null)
				{
					var newCachedItem = new CachedItem { Item = value };
					_customCache[key] = newCachedItem;
					SetLinks(newCachedItem, key, cacheLinks);
				}

				return value;
			}

			public List<T> GetAll()
			{
				// Only custom-key entries are returned; items cached by id or unique id are
				// excluded.
				return _customCache.Values.Select(v => v.Item).ToList();
			}

			void SetLinks(CachedItem cached, string customKey, List<CacheLinkByAction<T>> cacheLinks)
			{
				if (cacheLinks != null)
				{
					// Links are processed in parallel, and the inner lists are plain List objects,
					// so each list is locked while it is read or added to.
					cacheLinks.AsParallel().ForAll(link =>
					{
						// A link with both delegates null contributes nothing.
						if (link.GetLinkId != null || link.GetLinkUniqueId != null)
						{
							var linkId = link.GetLinkId?.Invoke(cached.Item);
							if (linkId != null)
							{
								// GetOrAdd creates the per-type and per-id containers on demand.
								// The Contains check keeps each key listed once per linked id.
								var idCacheKeys = _linkedIdReverseLookup.GetOrAdd(link.LinkType, _ => new ConcurrentDictionary<int, List<string>>());
								var cacheKeys = idCacheKeys.GetOrAdd(linkId.Value, _ => new List<string>());

								lock (cacheKeys)
									if (!cacheKeys.Contains(customKey))
										cacheKeys.Add(customKey);
							}

							var linkUniqueId = link.GetLinkUniqueId?.Invoke(cached.Item);
							if (linkUniqueId != null)
							{
								var uniqueIdCacheKeys = _linkedUniqueIdReverseLookup.GetOrAdd(link.LinkType, _ => new ConcurrentDictionary<string, List<string>>());
								var cacheKeys = uniqueIdCacheKeys.GetOrAdd(linkUniqueId, _ => new List<string>());

								lock (cacheKeys)
									if (!cacheKeys.Contains(customKey))
										cacheKeys.Add(customKey);
							}
						}
					});
				}
			}

			public void CacheForId(int id, T item)
			{
				// Stored without an id check.
				_idCache[id] = new CachedItem { Item = item };
			}

			class CachedItem
			{
				public T Item { get; set; }
				/// <summary>
				/// Starts at creation time and is refreshed on every hit. ClearStale compares it
				/// against now minus the window.
				/// </summary>
				public DateTime LastRead { get; set; } = DateTime.UtcNow;
			}

			/// <summary>
			/// Keys are copied with ToList before removal, so the dictionaries are not changed
			/// mid-scan. With 60 minutes, an entry last read 61 minutes ago is removed and one read
			/// 59 minutes ago stays. The reverse lookups are not pruned.
			/// </summary>
			public void ClearStale(int clearOlderThanMinutes = 60)
			{
				// Clear all items that have not been accessed in the specified amount of time
				foreach (var key in _idCache.Where(item => item.Value.LastRead < DateTime.UtcNow.AddMinutes(-clearOlderThanMinutes)).Select(item => item.Key).ToList())
					_idCache.TryRemove(key, out _);
				// An entry shared with _idCache has the same LastRead, so both copies usually
				// expire together.
				foreach (var key in _uniqueIdCache.Where(item => item.Value.LastRead < DateTime.UtcNow.AddMinutes(-clearOlderThanMinutes)).Select(item => item.Key).ToList())
					_uniqueIdCache.TryRemove(key, out _);
				foreach (var key in _customCache.Where(item => item.Value.LastRead < DateTime.UtcNow.AddMinutes(-clearOlderThanMinutes)).Select(item => item.Key).ToList())
					_customCache.TryRemove(key, out _);
			}

			public void ClearForId(int id)
			{
				_idCache.TryRemove(id, out _);
			}

			public void ClearForUniqueIdAndId(string uniqueId, int id)
			{
				if (!uniqueId.IsNullOrEmpty())
					_uniqueIdCache.TryRemove(uniqueId, out _);
				_idCache.TryRemove(id, out _);
			}

			public void ClearForLinkedId<U>(int id)
			{
				// Remove all items cached based on whether or not they link to the input item id
				if (_linkedIdReverseLookup.TryGetValue(typeof(U), out ConcurrentDictionary<int, List<string>> idCacheKeys) &&
					idCacheKeys.TryGetValue(id, out List<string> cacheKeys))
				{
					// Keys stay in the list after their entries are removed, so a later clear
					// retries them, and TryRemove on a missing key does nothing.
					lock (cacheKeys)
						foreach (var cacheKey in cacheKeys)
							_customCache.TryRemove(cacheKey, out _);
				}
			}

			public void ClearForLinkedUniqueId<U>(string uniqueId)
			{
				// Remove all items cached based on whether or not they link to the input item unique id
				if (_linkedUniqueIdReverseLookup.TryGetValue(typeof(U), out ConcurrentDictionary<string, List<string>> uniqueIdCacheKeys) &&
					uniqueIdCacheKeys.TryGetValue(uniqueId, out List<string> cacheKeys))
				{
					lock (cacheKeys)
						foreach (var cacheKey in cacheKeys)
							_customCache.TryRemove(cacheKey, out _);
				}
			}

			/// <summary>
			/// Lists each linked type once, even when both id and unique-id links exist for it.
			/// </summary>
			public IEnumerable<Type> LinkedTypes => _linkedIdReverseLookup.Keys.Concat(_linkedUniqueIdReverseLookup.Keys).Distinct();
		}
	}

	public class CacheIdAndLinks
	{
		public string Identifier { get; set; }
		public List<CacheLink> Links { get; set; }
	}

	/// <summary>
	/// Link values that are known before the item is loaded.
	/// </summary>
	public class CacheLink
	{
		public Type LinkType { get; set; }
		public int? LinkId { get; set; }
		public string LinkUniqueId { get; set; }
	}

	/// <summary>
	/// Link values computed from the loaded item; either delegate may be null.
	/// </summary>
	public class CacheLinkByAction<T>
	{
		public Type LinkType { get; set; }
		public Func<T, int> GetLinkId { get; set; }
		public Func<T, string> GetLinkUniqueId { get; set; }
	}
}
