/*
 * Fetches banner items for a locale from the database, drops disabled ones and stamps each result
 * with the locale it was requested under. The two public methods share one shape. Each returns an
 * empty sequence when offline or when the fetch throws, so callers get an empty list instead of an
 * exception. They differ only in the database path they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.Models;
using RenraLin.Backend.Firebase.Abstractions;
using RenraLin.Helpers;

namespace ObraLor.Repositories
{
    public class SynoRioBannerRepository : ISynoRioBannerRepository
    {
        readonly IDatabaseRepository _databaseService;

        public SynoRioBannerRepository(IDatabaseRepository databaseService)
        {
            _databaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
        }

        /// <summary>
        /// Reads from the fixed path "items/Global/" plus the locale, so "fr" reads
        /// "items/Global/fr".
        /// </summary>
        public async Task<IEnumerable<SynoRioBannerItem>> GetGlobalLocalizedActiveItemsAsync(string localizedValue)
        {
            if (!ConnectivityHelper.IsConnected)
                return Enumerable.Empty<SynoRioBannerItem>();

            try
            {
                // `IsDisable != true` keeps items whose flag is false or null, so only items
                // explicitly marked disabled are dropped; a null result from the fetch throws here
                // and ends in the catch below.
                List<SynoRioBannerItem> returnItems = (await _databaseService.GetItemsAsync<SynoRioBannerItem>("items/Global/" + localizedValue).ConfigureAwait(false)).Where(i => i.IsDisable != true).ToList();

                returnItems.ForEach(r => r.Localized = localizedValue);

                return returnItems;
            }
            catch
            {
                return Enumerable.Empty<SynoRioBannerItem>();
            }
        }

        /// <summary>
        /// Same steps as the global variant, but reads under the configured localized banner path
        /// joined to the locale with "/".
        /// </summary>
        public async Task<IEnumerable<SynoRioBannerItem>> GetLocalizedActiveItemsAsync(string localizedValue)
        {
            if (!ConnectivityHelper.IsConnected)
                return Enumerable.Empty<SynoRioBannerItem>();

            try
            {
                List<SynoRioBannerItem> returnItems = (await _databaseService.GetItemsAsync<SynoRioBannerItem>(GlobalSettings.BANNER_BACKEND_BANNERITEMLOCALIZEDPATH + "/" + localizedValue).ConfigureAwait(false)).Where(i => i.IsDisable != true).ToList();

                returnItems.ForEach(r => r.Localized = localizedValue);

                return returnItems;
            }
            catch
            {
                return Enumerable.Empty<SynoRioBannerItem>();
            }
        }
    }
}
