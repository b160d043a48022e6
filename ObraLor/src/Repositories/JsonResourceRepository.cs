/*
 * Fetches a JSON resource over HTTP and keeps it in a cache service keyed by resource name. A
 * separate metadata document holds a DownloadTokens value that decides when the cached copy is
 * stale. GetAsync takes one of three paths: offline it reads only the cache, in single-instance
 * mode it shares one lazily started load, and otherwise it runs GetJsonResource with per-call
 * overrides of the name and URLs. GetJsonResource fetches the metadata, asks the cache for the
 * data, and reloads when the tokens differ. GetJsonResourceMetadataPopulated does the download and
 * is the override point for subclasses.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.DTOs;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using Newtonsoft.Json;

namespace ObraLor.Repositories
{
    public class JsonResourceRepository<T> : IJsonResourceRepository<T> where T : class
    {
        private readonly string _jsonResourceName;
        private readonly string _jsonResourceDataSource;
        private readonly string _jsonResourceMetadataSource;
        /// <summary>
        /// Set only when isSingleInstance is true and null otherwise; GetAsync checks
        /// _isSingleInstance before touching it.
        /// </summary>
        private readonly AsyncLazy<T> _items;
        private readonly ICacheService _cacheService;
        private readonly bool _isSingleInstance;
        private readonly HttpClientHandler _clientHandler;
        private readonly HttpClient _client;

        public JsonResourceRepository(string jsonResourceName, string jsonResourceDataSource,
            string jsonResourceMetadataSource,
            ICacheService cacheService,
            bool isSingleInstance = false)
        {
            _jsonResourceName = jsonResourceName;
            _jsonResourceDataSource = jsonResourceDataSource;
            _jsonResourceMetadataSource = jsonResourceMetadataSource;
            _cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));

            _clientHandler = new HttpClientHandler();
            _client = new HttpClient(_clientHandler);
            _client.DefaultRequestHeaders.UserAgent.TryParseAdd("JsonArrayResourceRepository");

            _isSingleInstance = isSingleInstance;

            // Binds the constructor's name and URLs into the lazy load, so in single-instance mode
            // the arguments passed to GetAsync are ignored; RetryOnFailure lets a failed load
            // start again on a later access instead of keeping the faulted task.
            if (isSingleInstance)
                _items = new AsyncLazy<T>(() =>
                    GetJsonResource(jsonResourceName, jsonResourceDataSource,
                        jsonResourceMetadataSource), AsyncLazyFlags.RetryOnFailure);
        }

        protected virtual async Task<T> GetJsonResource(string jsonResourceName, string jsonResourceDataSource,
            string jsonResourceMetadataSource)
        {
            // All three values are required; a null name or URL throws before any request is made.
            if (jsonResourceName == null || jsonResourceDataSource == null || jsonResourceMetadataSource == null)
                throw new ArgumentNullException("Missing json resources");

            //To check new version every time called
            var metadataSource = await _client.GetStringAsync(jsonResourceMetadataSource);
            // Only the DownloadTokens value of this metadata is used: it is compared with the
            // cached copy and stamped onto any newly downloaded data.
            var metadata = JsonConvert.DeserializeObject<JsonResourceMetadata<T>>(metadataSource);

            // On a cache miss the factory downloads the data stamped with the current token; on a
            // hit the stored entry comes back with whatever token it was saved under.
            var cached = await _cacheService.GetAsync(jsonResourceName,
                    () => GetJsonResourceMetadataPopulated(jsonResourceDataSource, metadata.DownloadTokens),
                    expireIn: GlobalSettings.CACHE_INFINITE_EXPIREIN)
                ;

            // Tokens are compared as strings: cached "a" against current "b" repeats the cache
            // call with its boolean argument set to true and the same factory, to get data stamped
            // with "b"; equal tokens, including both null, keep the cached data.
            if (cached.DownloadTokens != metadata.DownloadTokens)
                cached = await _cacheService.GetAsync(jsonResourceName,
                    () => GetJsonResourceMetadataPopulated(jsonResourceDataSource, metadata.DownloadTokens), true,
                    GlobalSettings.CACHE_INFINITE_EXPIREIN);

            return cached.Data;
        }

        protected virtual async Task<JsonResourceMetadata<T>> GetJsonResourceMetadataPopulated(string dataSource,
            string downloadTokens)
        {
            // Deserializes straight from the response stream instead of first reading the body
            // into a string; all three readers are disposed when the block ends.
            using (var stream = await _client.GetStreamAsync(dataSource))
            using (var reader = new StreamReader(stream))
            using (var json = new JsonTextReader(reader))
            {
                var serializer = new JsonSerializer();
                var data = serializer.Deserialize<T>(json);

                // Stamps the data with the token it was fetched under, which GetJsonResource
                // compares on later calls.
                return new JsonResourceMetadata<T>
                {
                    DownloadTokens = downloadTokens,
                    Data = data
                };
            }
        }

        public async Task<T> GetAsync(string jsonResourceName = null, string jsonResourceDataSource = null,
            string jsonResourceMetadataSource = null)
        {
            // Offline, the cache is the only source unless a single-instance load has already
            // started, in which case its task is awaited just as when online.
            if (!ConnectivityHelper.IsConnected && !(_isSingleInstance && _items.IsStarted))
            {
                // The factory returns null, so a cache miss yields null metadata and no download
                // is attempted.
                var jsonResourceMetadata = await _cacheService.GetAsync<JsonResourceMetadata<T>>(
                    jsonResourceName ?? _jsonResourceName,
                    () => Task.FromResult<JsonResourceMetadata<T>>(null));
                // Null metadata becomes default(T), which is null because T is a class.
                return jsonResourceMetadata != null ? jsonResourceMetadata.Data : default(T);
            }

            // Both branches go through Helper.ReturnDefaultOnExceptionAsync with default(T) as the
            // fallback, and any null override falls back to the value given to the constructor.
            return _isSingleInstance ? await Helper.ReturnDefaultOnExceptionAsync(() => _items.Task, default(T)) :
                await Helper.ReturnDefaultOnExceptionAsync(() => GetJsonResource(jsonResourceName ?? _jsonResourceName,
                    jsonResourceDataSource ?? _jsonResourceDataSource,
                    jsonResourceMetadataSource ?? _jsonResourceMetadataSource), default(T));
        }
    }
}
