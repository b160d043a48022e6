/*
 * Contract that returns each section of the app configuration as a typed object: preferences,
 * waste type recognition, login, virtual card and points providers, translations, CO2 calculator,
 * waste types, incident alerts, maps, verification and custom data. Several getters take a
 * forceRefresh flag that defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObraLor.Models;

namespace ObraLor.Abstractions.Repositories
{
    public interface ISynoRioConfigRepository
    {
        Task<GeneralPreferences> GetGeneralPreferencesAsync();

        Task<WasteTypeRecognitionConfig> GetWasteTypeRecognitionConfigAsync();

        Task<LoginConfig> GetLoginConfigAsync();

        Task<VirtualCardConfig> GetVirtualCardConfigAsync(bool forceRefresh = false);

        Task<Dictionary<string, VirtualCardPointsProvider>> GetVirtualCardPointsProvidersConfigAsync();

        Task<TranslationsConfig> GetTranslationConfigAsync();

        Task<CO2CalculatorConfig> GetCO2CalculatorConfigAsync();

        /// <summary>
        /// Both flags default to false and defaultCustomDataConfig to null, so a call with no
        /// arguments uses all of these defaults.
        /// </summary>
        Task<List<WasteType>> GetWasteTypesAsync(bool forceRefresh = false, bool includeHidden = false, CustomDataConfig defaultCustomDataConfig = null);

        /// <summary>
        /// Looked up by an id string, unlike most other sections here, which take no key.
        /// </summary>
        Task<IncidentAlertConfig> GetIncidentAlertConfigAsync(string id);

        Task<VirtualCardPointsProvider> GetVirtualCardPointsProviderConfigAsync(string providerId, bool forceRefresh = false);

        Task<Dictionary<string, CustomMapConfig>> GetCustomMapConfigsAsync(bool forceRefresh = false);

        Task<VerificationSystemConfig> GetVerificationSystemConfigAsync(string id);

        Task<Dictionary<string, CustomDataConfig>> GetCustomDataConfigsAsync(bool forceRefresh = false);
        
        /// <summary>
        /// Returns a list, whereas the other custom data getters return dictionaries keyed by
        /// string.
        /// </summary>
        Task<List<CustomDataConfig>> GetGeoLocatedCustomDataConfigsAsync(bool forceRefresh = false);
        
        Task<Dictionary<string, CustomDataConfig>> GetRegionCustomDataConfigsAsync(bool forceRefresh = false);
    }
}
