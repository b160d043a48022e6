/*
 * Reads and writes SynoRio items, choosing between a backend repository and a custom JSON source
 * named by the current custom data config. Writes, deletes and full listings go straight to the
 * backend. Lookups by area and by id use the custom source when the config has a
 * SynoRioDataSource, filtering in memory; otherwise they query the backend with a predicate.
 * WarmUp and both lookups use the cache key "SynoRioItems|{Id}" for the custom source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.Models;
using RenraLin.Backend.Azure.Abstractions;
using RenraLin.DTOs;
using RenraLin.Helpers;

namespace ObraLor.Repositories
{
    public class SynoRioRepository : ISynoRioRepository
    {
        readonly IBackendRepository<SynoRioItem> _synoRioBackendService;
        readonly IJsonArrayResourceRepository<SynoRioItem> _customSynoRioItemsRepository;
        readonly ISynoRioConfigRepository _synoRioConfigRepository;

        public SynoRioRepository(IBackendRepository<SynoRioItem> synoRioBackendService, IJsonArrayResourceRepository<SynoRioItem> customSynoRioItemsRepository, ISynoRioConfigRepository synoRioConfigRepository)
        {
            _synoRioBackendService = synoRioBackendService ?? throw new ArgumentNullException(nameof(synoRioBackendService));
            _customSynoRioItemsRepository = customSynoRioItemsRepository ?? throw new ArgumentNullException(nameof(customSynoRioItemsRepository));
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
        }

        /// <summary>
        /// When offline the write is skipped and the caller is not told.
        /// </summary>
        public async Task AddOrUpdateItemAsync(SynoRioItem item)
        {
            if (!ConnectivityHelper.IsConnected)
                return;

            await _synoRioBackendService.AddOrUpdateItemAsync(item);
        }

        /// <summary>
        /// Unlike adding, this calls the backend whatever the connectivity state.
        /// </summary>
        public async Task DeleteItemAsync(SynoRioItem item)
        {
            await _synoRioBackendService.DeleteItemAsync(item);
        }

        public async Task<IEnumerable<SynoRioItem>> GetAllItemsAsync()
        {
            if (!ConnectivityHelper.IsConnected)
                return Enumerable.Empty<SynoRioItem>();

            return await _synoRioBackendService.GetAllItemsAsync();
        }

        /// <summary>
        /// The loaded items are discarded; the call loads the same custom-source key that the
        /// lookups below read.
        /// </summary>
        public async Task WarmUp()
        {
            if (!ConnectivityHelper.IsConnected)
                return;

            CustomDataConfig customDataConfig = await ObraLor.Helpers.Utils.GetCustomDataConfig(_synoRioConfigRepository, true, true);

            if(customDataConfig?.SynoRioDataSource != null)
            {
                string cacheKey = $"SynoRioItems|{customDataConfig.Id}";
                await _customSynoRioItemsRepository.GetAllItemsAsync(cacheKey, customDataConfig.SynoRioDataSource, customDataConfig.SynoRioMetadataSource);
            }
        }

        /// <summary>
        /// Bounds are inclusive on every side: with Top 10 and Bottom 5, items at latitude 5 and 10
        /// both match. The type must equal synoRioType.Id, and a non-null filter must appear in the
        /// item's tags.
        /// </summary>
        public async Task<IEnumerable<SynoRioItem>> GetItemsByTypeAndBoundingCoordinatesAsync(BoundingCoordinates coordinates, WasteType synoRioType, string filter = null, CustomDataConfig defaultCustomDataConfig = null)
        {
            if (!ConnectivityHelper.IsConnected)
                return Enumerable.Empty<SynoRioItem>();

            IEnumerable<SynoRioItem> result;
            // The lookup passes false as its last argument here, unlike the other calls in this
            // class.
            CustomDataConfig customDataConfig = defaultCustomDataConfig ?? await ObraLor.Helpers.Utils.GetCustomDataConfig(_synoRioConfigRepository, true, false);
            if (customDataConfig?.SynoRioDataSource != null)
            {
                string cacheKey = $"SynoRioItems|{customDataConfig.Id}";
                result = await _customSynoRioItemsRepository.GetAllItemsAsync(cacheKey, customDataConfig.SynoRioDataSource, customDataConfig.SynoRioMetadataSource);
                // The in-memory filter also drops disabled items and treats null Tags as not
                // matching a filter.
                result = result?.Where(i => i.Latitude <= coordinates.Top && i.Latitude >= coordinates.Bottom && i.Longitude >= coordinates.Left && i.Longitude <= coordinates.Right && i.Type == synoRioType.Id && (filter is null || i.Tags?.Contains(filter) == true) && i.IsDisable != true);
            }
            else
            {
                // There are two predicates so the tag clause is sent only when a filter is given;
                // neither one checks IsDisable.
                result = filter is null
                ? await _synoRioBackendService.GetItemsByPredicate(i => i.Latitude <= coordinates.Top && i.Latitude >= coordinates.Bottom && i.Longitude >= coordinates.Left && i.Longitude <= coordinates.Right && i.Type == synoRioType.Id)
                : await _synoRioBackendService.GetItemsByPredicate(i => i.Latitude <= coordinates.Top && i.Latitude >= coordinates.Bottom && i.Longitude >= coordinates.Left && i.Longitude <= coordinates.Right && i.Type == synoRioType.Id && i.Tags.Contains(filter));
            }
            return result;
        }

        public async Task<SynoRioItem> GetItemByIdAsync(string id)
        {
            // Offline or a null id returns null without any lookup.
            if (!ConnectivityHelper.IsConnected || id == null)
                return null;

            SynoRioItem result = null;
            CustomDataConfig customDataConfig = await ObraLor.Helpers.Utils.GetCustomDataConfig(_synoRioConfigRepository, true, true);
            if (customDataConfig?.SynoRioDataSource != null)
            {
                string cacheKey = $"SynoRioItems|{customDataConfig.Id}";
                IEnumerable<SynoRioItem> cacheItems = await _customSynoRioItemsRepository.GetAllItemsAsync(cacheKey, customDataConfig.SynoRioDataSource, customDataConfig.SynoRioMetadataSource);
                // Disabled items are not returned from the custom source; the backend path below
                // returns the first id match without that check.
                result = cacheItems?.FirstOrDefault(i => i.Id == id && i.IsDisable != true);
            }
            else
            {
                result = (await _synoRioBackendService.GetItemsByPredicate(i => i.Id == id))?.FirstOrDefault();
            }
            return result;
        }
    }
}
