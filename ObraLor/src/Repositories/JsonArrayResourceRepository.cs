/*
 * Specializes the JSON resource repository for resources that are JSON arrays. It can pass the
 * downloaded items through a transform before they are cached. GetAllItemsAsync wraps the base
 * GetAsync so that callers receive an empty sequence instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.DTOs;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using Newtonsoft.Json;

namespace ObraLor.Repositories
{
    public class JsonArrayResourceRepository<T> : JsonResourceRepository<IEnumerable<T>>,
        IJsonArrayResourceRepository<T> where T : class
    {
        /// <summary>
        /// Optional; when null, the downloaded items are kept unchanged.
        /// </summary>
        private readonly Func<IEnumerable<T>, IEnumerable<T>> _itemsTransform;

        public JsonArrayResourceRepository(string jsonResourceName, string jsonResourceDataSource,
            string jsonResourceMetadataSource,
            ICacheService cacheService,
            Func<IEnumerable<T>, IEnumerable<T>> itemsTransform = null,
            bool isSingleInstance = false) :
            base(jsonResourceName, jsonResourceDataSource, jsonResourceMetadataSource,
                cacheService, isSingleInstance)
        {
            _itemsTransform = itemsTransform;
        }

        /// <summary>
        /// Runs inside the cache factory of the base class, so the transform applies once per
        /// download and the cache stores the transformed items; offline reads then return those
        /// items as they are.
        /// </summary>
        protected override async Task<JsonResourceMetadata<IEnumerable<T>>> GetJsonResourceMetadataPopulated(
            string dataSource, string downloadTokens)
        {
            var jsonResourceMetadata = await base.GetJsonResourceMetadataPopulated(dataSource, downloadTokens);

            if (_itemsTransform != null && jsonResourceMetadata != null) jsonResourceMetadata.Data = _itemsTransform.Invoke(jsonResourceMetadata.Data);

            return jsonResourceMetadata;
        }

        public async Task<IEnumerable<T>> GetAllItemsAsync(string jsonResourceName = null,
            string jsonResourceDataSource = null, string jsonResourceMetadataSource = null)
        {
            var items = await GetAsync(jsonResourceName, jsonResourceDataSource, jsonResourceMetadataSource);
            // The base GetAsync can yield null, for example offline with nothing cached, and this
            // turns it into an empty sequence.
            return items ?? Enumerable.Empty<T>();
        }
    }
}
