/*
 * Loads app configuration objects from the database, most of them through one cached helper.
 * GetConfigInternalAsync is the common path. In debug mode it reads the database directly;
 * otherwise it goes through the cache service with a configured timeout. Waste types, the CO2
 * calculator and waste-type recognition first ask Utils.GetCustomDataConfig, passing this
 * repository, for a custom data config. When that config names a data source, they read from the
 * matching JSON resource repository instead. Otherwise they read a database path and, for waste
 * types and CO2, fall back to a "Default" path when that read is empty. Incident alert,
 * verification system and the full points-provider map bypass the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.Models;
using RenraLin.Backend.Firebase.Abstractions;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using RenraLin.Services.Diagnostics.Abstraction;

namespace ObraLor.Repositories
{
    public class SynoRioConfigRepository : ISynoRioConfigRepository
    {
        readonly IDatabaseRepository _databaseService;
        readonly IJsonArrayResourceRepository<WasteType> _customWasteTypeRepository;
        readonly IJsonResourceRepository<CO2CalculatorConfig> _customCO2CalculatorRepository;
        readonly IJsonResourceRepository<WasteTypeRecognitionConfig> _customWasteTypeRecognitionRepository;
        readonly ICacheService _cacheService;
        readonly IDebugService _debugService;

        public SynoRioConfigRepository(IDatabaseRepository databaseService, IJsonArrayResourceRepository<WasteType> customWasteTypeRepository, IJsonResourceRepository<CO2CalculatorConfig> customCO2CalculatorRepository, IJsonResourceRepository<WasteTypeRecognitionConfig> customWasteTypeRecognitionRepository, ICacheService cacheService, IDebugService debugService)
        {
            _databaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
            _customWasteTypeRepository = customWasteTypeRepository ?? throw new ArgumentNullException(nameof(customWasteTypeRepository));
            _customCO2CalculatorRepository = customCO2CalculatorRepository ?? throw new ArgumentNullException(nameof(customCO2CalculatorRepository));
            _customWasteTypeRecognitionRepository = customWasteTypeRecognitionRepository ?? throw new ArgumentNullException(nameof(customWasteTypeRecognitionRepository));
            _cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
            // The debug service is optional; no null check here, so later uses go through `?.`.
            _debugService = debugService;
        }

        /// <summary>
        /// The cache key defaults through CallerMemberName to the calling method's name, so
        /// GetLoginConfigAsync caches under "GetLoginConfigAsync". Getters that pass an explicit
        /// key share that entry. `key` is forwarded with `path` to GetItemAsync to pick one child
        /// of the node.
        /// </summary>
        async Task<T> GetConfigInternalAsync<T>(string path, string key = null, [CallerMemberName]string cacheKey = null, bool forceRefresh = false)
            where T : class
        {
            // Debug mode skips the cache, so every call reads current database values instead of a
            // possibly stale cached copy.
            if (_debugService?.IsDebugOn == true)
            {
                if (!ConnectivityHelper.IsConnected)
                    return null;

                return await _databaseService.GetItemAsync<T>(path, key).ConfigureAwait(false);
            }

            // The factory runs its own connectivity check, so the offline test applies only when
            // the cache service invokes it; offline it yields null.
            return await _cacheService.GetAsync<T>(cacheKey, async () =>
            {
                if (!ConnectivityHelper.IsConnected)
                    return null;

                return await _databaseService.GetItemAsync<T>(path, key).ConfigureAwait(false);

            }, forceRefresh, GlobalSettings.CONFIG_CACHE_TIMEOUT);
        }

        public Task<GeneralPreferences> GetGeneralPreferencesAsync() => GetConfigInternalAsync<GeneralPreferences>("generalpreferences", null, "GeneralPreferences");


        public async Task<WasteTypeRecognitionConfig> GetWasteTypeRecognitionConfigAsync()
        {
            // The custom data config decides whether recognition data comes from a custom JSON
            // source or from the database.
            CustomDataConfig customDataConfig = await ObraLor.Helpers.Utils.GetCustomDataConfig(this, true, true);

            if(customDataConfig?.WasteTypeRecognitionConfigDataSource != null)
            {
                // The cache key includes the custom config Id, so each config caches separately:
                // Id "abc" gives "WasteTypeRecognition|abc".
                string cacheKey = $"WasteTypeRecognition|{customDataConfig.Id}";
                return await _customWasteTypeRecognitionRepository.GetAsync(cacheKey, customDataConfig.WasteTypeRecognitionConfigDataSource, customDataConfig.WasteTypeRecognitionConfigMetadataSource);
            }
            
            return await GetConfigInternalAsync<WasteTypeRecognitionConfig>("wastetyperecognition");
        }

        /// <summary>
        /// A null id returns null without a database call; this read is uncached and has no
        /// connectivity check.
        /// </summary>
        public async Task<IncidentAlertConfig> GetIncidentAlertConfigAsync(string id)
        {
            if (id == null)
                return null;

            return await _databaseService.GetItemAsync<IncidentAlertConfig>("incidentalert/" + id).ConfigureAwait(false);
        }

        public async Task<VerificationSystemConfig> GetVerificationSystemConfigAsync(string id)
        {
            if (id == null)
                return null;

            return await _databaseService.GetItemAsync<VerificationSystemConfig>("verificationsystem/" + id).ConfigureAwait(false);
        }

        /// <summary>
        /// Only forceRefresh is passed by name, so key stays null and the cache key is the calling
        /// method's name, e.g. "GetCustomMapConfigsAsync".
        /// </summary>
        public Task<Dictionary<string, CustomMapConfig>> GetCustomMapConfigsAsync(bool forceRefresh = false) => GetConfigInternalAsync<Dictionary<string, CustomMapConfig>>("custommap", forceRefresh: forceRefresh);
        public Task<VirtualCardConfig> GetVirtualCardConfigAsync(bool forceRefresh = false) => GetConfigInternalAsync<VirtualCardConfig>("virtualcard", forceRefresh: forceRefresh);

        public Task<Dictionary<string, CustomDataConfig>> GetCustomDataConfigsAsync(bool forceRefresh = false) => GetConfigInternalAsync<Dictionary<string, CustomDataConfig>>("customdata", forceRefresh: forceRefresh);
        public Task<List<CustomDataConfig>> GetGeoLocatedCustomDataConfigsAsync(bool forceRefresh = false) => GetConfigInternalAsync<List<CustomDataConfig>>("customdata_geolocated", forceRefresh: forceRefresh);
        public Task<Dictionary<string, CustomDataConfig>> GetRegionCustomDataConfigsAsync(bool forceRefresh = false) => GetConfigInternalAsync<Dictionary<string, CustomDataConfig>>("customdata_region", forceRefresh: forceRefresh);

        /// <summary>
        /// Reads the whole providers map directly and uncached, returning null when offline; the
        /// single-provider getter below reads the same path with a key and caches per provider.
        /// </summary>
        public async Task<Dictionary<string, VirtualCardPointsProvider>> GetVirtualCardPointsProvidersConfigAsync()
        {
            if (!ConnectivityHelper.IsConnected)
                return null;

            return await _databaseService.GetItemAsync<Dictionary<string, VirtualCardPointsProvider>>("virtualcard/pointsproviders").ConfigureAwait(false);
        }

        /// <summary>
        /// Each provider gets its own entry: providerId "p1" caches under
        /// "VirtualCardPointsProvidersConfig|p1".
        /// </summary>
        public Task<VirtualCardPointsProvider> GetVirtualCardPointsProviderConfigAsync(string providerId, bool forceRefresh = false) => GetConfigInternalAsync<VirtualCardPointsProvider>("virtualcard/pointsproviders", providerId, $"VirtualCardPointsProvidersConfig|{providerId}", forceRefresh);

        public Task<LoginConfig> GetLoginConfigAsync() => GetConfigInternalAsync<LoginConfig>("login");

        public Task<TranslationsConfig> GetTranslationConfigAsync() => GetConfigInternalAsync<TranslationsConfig>("translations", null, "TranslationsConfig");

        public async Task<CO2CalculatorConfig> GetCO2CalculatorConfigAsync()
        {
            CustomDataConfig customDataConfig = await ObraLor.Helpers.Utils.GetCustomDataConfig(this, true, true);

            if (customDataConfig?.CO2CalculatorDataSource != null)
            {
                string cacheKey = $"CO2Calculator|{customDataConfig.Id}";
                return await _customCO2CalculatorRepository.GetAsync(cacheKey, customDataConfig.CO2CalculatorDataSource, customDataConfig.CO2CalculatorMetadataSource);
            }

            CO2CalculatorConfig co2CalculatorConfig = await GetConfigInternalAsync<CO2CalculatorConfig>(GlobalSettings.CONFIG_BACKEND_CO2CALCULATOR_PATH, null, "CO2CalculatorConfig");
            // Falls back when the config is null, its group list is null, or the list is empty.
            if (co2CalculatorConfig == null || !(co2CalculatorConfig?.CO2CalculatorGroups?.Any() == true))
            {
                // This read uses the same cache key as the first read, so forceRefresh is set to
                // reload instead of getting the empty entry back from the cache.
                co2CalculatorConfig = await GetConfigInternalAsync<CO2CalculatorConfig>("co2calculator/Default", null, "CO2CalculatorConfig", true);
            }

            return co2CalculatorConfig;
        }

        public async Task<List<WasteType>> GetWasteTypesAsync(bool forceRefresh = false, bool includeHidden = false, CustomDataConfig defaultCustomDataConfig = null)
        {
            // Callers that already hold a custom data config can pass it to skip the lookup.
            CustomDataConfig customDataConfig = defaultCustomDataConfig ?? (await ObraLor.Helpers.Utils.GetCustomDataConfig(this, true, true));

            IEnumerable<WasteType> config;

            if (customDataConfig?.WasteTypeDataSource != null)
            {
                string cacheKey = $"WasteTypes|{customDataConfig.Id}";

                config = await _customWasteTypeRepository.GetAllItemsAsync(cacheKey, customDataConfig.WasteTypeDataSource, customDataConfig.WasteTypeMetadataSource);
            }
            else
            {
                config = await GetConfigInternalAsync<List<WasteType>>(GlobalSettings.CONFIG_BACKEND_WASTETYPES_PATH, null, "WasteTypesConfig", forceRefresh);
                if (config == null || !config.Any())
                {
                    // Same fallback as the CO2 config: shared key "WasteTypesConfig", so the
                    // Default read forces a refresh.
                    config = await GetConfigInternalAsync<List<WasteType>>("wastetypes/Default", null, "WasteTypesConfig", true);
                }
            }

            // Disabled types are always dropped; hidden ones are dropped unless includeHidden is
            // true; null flags count as not set. Returns null when no config was found.
            return config?.Where(i => i.IsDisable != true && (includeHidden || i.IsHidden != true))?.ToList();
        }
    }
}
