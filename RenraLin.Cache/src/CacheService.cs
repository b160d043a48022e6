/*
 * Wraps the MonkeyCache file store. A read checks expiry under a lock and returns a stored
 * non-null value; otherwise it awaits the caller's factory, works out an expiry and stores the
 * result. The fixed-expiry overload forwards to the function-based GetAsync.
 */
using System;
using MonkeyCache.FileStore;
using System.Threading.Tasks;
using RenraLin.Cache.Abstractions;

namespace RenraLin.Cache
{
	public class CacheService : ICacheService
	{
		private readonly TimeSpan? _dataExpiration;
		private readonly object _lock = new object();

		public CacheService(string applicationId, TimeSpan? dataExpiration = null)
		{
			// Barrel.ApplicationId is static, so the most recently constructed instance sets it
			// for every instance.
			Barrel.ApplicationId = applicationId ?? throw new ArgumentNullException(nameof(applicationId));
			_dataExpiration = dataExpiration;
		}

		public string BuildKey(params string[] values)
			=> string.Join("|", values);

		public bool IsExpired(string key)
			=> Barrel.Current.IsExpired(key);

		public void Clear(string key)
			=> Barrel.Current.Empty(key);

		#region ICacheService implementation

		public async Task<T> GetAsync<T>(string key, Func<Task<T>> dataToCache, bool forceRefresh, Func<T, Task<TimeSpan?>> expireIn)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			// At least one source of expiry is required, because a fetched value cannot be stored
			// without one.
			if (_dataExpiration == null && expireIn == null)
			{
				throw new InvalidOperationException("Data expiration must be provided");
			}

			// A lock cannot contain an await, so it guards only store access and the factory runs
			// outside it.
			lock (_lock)
			{
				if (!forceRefresh && !Barrel.Current.IsExpired(key))
				{
					try
					{
						var data = Barrel.Current.Get<T>(key);
						if (data != null)
						{
							return data;
						}
						else
						{
							// A stored null or unreadable entry is removed, so the read falls
							// through to the factory.
							Barrel.Current.Empty(key);
						}
					}
					catch (Newtonsoft.Json.JsonSerializationException)
					{
						Barrel.Current.Empty(key);
					}
				}
			}

			if (dataToCache != null)
			{
				var data = await dataToCache();
				TimeSpan? expiration = null;
				if (expireIn != null && data != null)
				{
					expiration = await expireIn(data);
				}
				lock (_lock)
				{
					// Null results are returned but not stored, and expireIn is not called for
					// them.
					if (data != null)
					{
						Barrel.Current.Add(key, data, expiration ?? _dataExpiration.Value);
					}
				}

				return data;
			}
			throw new InvalidOperationException($"You need data to cache when forcing refresh or cached data is expired for key {key}");
		}

		public Task<T> GetAsync<T>(string key, Func<Task<T>> dataToCache = null, bool forceRefresh = false, TimeSpan? expireIn = null)
		   => GetAsync(key, dataToCache, forceRefresh, expireIn == null ? null : (Func<T, Task<TimeSpan?>>)(_ => Task.FromResult(expireIn)));

		public void ClearAll()
		   => Barrel.Current.EmptyAll();

		public void Clear(params string[] keys)
			=> Barrel.Current.Empty(keys);

		#endregion
	}
}
