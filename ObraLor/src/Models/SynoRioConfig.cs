/*
 * Configuration classes that Newtonsoft deserializes from JSON through lower-case property names.
 * SynoRioConfig groups the general preferences with two further sections, and the other classes
 * describe login, custom map and custom data entries. Nullable value types let a missing key stay
 * null, so it can be told apart from false or zero. The string-keyed string dictionaries have the
 * same shape as the localized dictionaries that SynoRioBannerItem hands to
 * LocalizationHelper.GetLocalizedText.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    /// <summary>
    /// Root object; each section is null when its key is absent from the JSON.
    /// </summary>
    public class SynoRioConfig
    {
        [JsonProperty(PropertyName = "generalpreferences")]
        public GeneralPreferences GeneralPreferences { get; set; }

        [JsonProperty(PropertyName = "co2calculator")]
        public CO2CalculatorConfig CO2CalculatorConfig { get; set; }

        [JsonProperty(PropertyName = "wastetyperecognition")]
        public WasteTypeRecognitionConfig WasteTypeRecognitionConfig { get; set; }
    }

    /// <summary>
    /// App-wide preferences; every flag and count is nullable, so each caller has to choose a
    /// default for a missing key.
    /// </summary>
    public class GeneralPreferences
    {
        [JsonProperty(PropertyName = "backendendpoint")]
        public string BackendEndpoint { get; set; }

        /// <summary>
        /// Second endpoint key beside BackendEndpoint; LoginConfig carries the same pair.
        /// </summary>
        [JsonProperty(PropertyName = "backendendpointdebug")]
        public string BackendEndpointDebug { get; set; }

        [JsonProperty(PropertyName = "newsynoriodisable")]
        public bool? NewSynoRioDisable { get; set; }

        [JsonProperty(PropertyName = "requestalwayslocationpermission")]
        public bool? RequestAlwaysLocationPermission { get; set; }

        [JsonProperty(PropertyName = "maxfavscount")]
        public int? MaxFavsCount { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimebody")]
        public Dictionary<string, string> FavAddFirstTimeBody { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimelinktext")]
        public Dictionary<string, string> FavAddFirstTimeLinkText { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimelinkurl")]
        public Dictionary<string, string> FavAddFirstTimeLinkUrl { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimedisableforversion")]
        public string FavAddFirstTimeDisableForVersion { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimeavoidhide")]
        public bool? FavAddFirstTimeAvoidHide { get; set; }

        [JsonProperty(PropertyName = "favaddfirsttimedisable")]
        public bool? FavAddFirstTimeDisable { get; set; }

        [JsonProperty(PropertyName = "sharemessage")]
        public Dictionary<string, string> ShareMessage { get; set; }

        [JsonProperty(PropertyName = "sharerecyclingspotmessage")]
        public Dictionary<string, string> ShareRecyclingSpotMessage { get; set; }

        [JsonProperty(PropertyName = "helpurl")]
        public Dictionary<string, string> HelpUrl { get; set; }

        /// <summary>
        /// Maps a string key to a nullable flag, so a key can be absent, present with null, or
        /// present with a value, and callers see these three as different.
        /// </summary>
        [JsonProperty(PropertyName = "wastetypeshasinfo")]
        public Dictionary<string, bool?> WasteTypesHasInfo { get; set; }

        /// <summary>
        /// Maps a string key to a WasteTypesInfo record; the dictionary itself is null when its key
        /// is missing from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "wastetypesinfo")]
        public Dictionary<string, WasteTypesInfo> WasteTypesInfo { get; set; }

    }

    /// <summary>
    /// Text and URL fields for one entry of GeneralPreferences.WasteTypesInfo; unlike the
    /// preference dictionaries, these are single strings and not per-key maps.
    /// </summary>
    public class WasteTypesInfo
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        [JsonProperty(PropertyName = "linktext")]
        public string LinkText { get; set; }

        [JsonProperty(PropertyName = "linkurl")]
        public string LinkUrl { get; set; }

        [JsonProperty(PropertyName = "imageurl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "imagelinkurl")]
        public string ImageLinkUrl { get; set; }
    }

    /// <summary>
    /// Login settings; ExpireIn is nullable, so an absent key can be told apart from zero.
    /// </summary>
    public class LoginConfig
    {
        [JsonProperty(PropertyName = "backendendpoint")]
        public string BackendEndpoint { get; set; }

        [JsonProperty(PropertyName = "backendendpointdebug")]
        public string BackendEndpointDebug { get; set; }

        [JsonProperty(PropertyName = "provider")]
        public string Provider { get; set; }

        [JsonProperty(PropertyName = "expirein")]
        public double? ExpireIn { get; set; }
    }

    /// <summary>
    /// Custom map entry whose Image is a string-keyed dictionary rather than a single value.
    /// </summary>
    public class CustomMapConfig
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        [JsonProperty(PropertyName = "image")]
        public Dictionary<string, string> Image { get; set; }
    }

    /// <summary>
    /// Each data source key is paired with a metadata source key, the same pairing that
    /// JsonResourceRepository takes in its constructor: one URL for the payload and one for the
    /// metadata whose DownloadTokens decide when the cached payload is refreshed.
    /// </summary>
    public class CustomDataConfig
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "synoriodatasource")]
        public string SynoRioDataSource { get; set; }

        [JsonProperty(PropertyName = "synoriometadatasource")]
        public string SynoRioMetadataSource { get; set; }

        [JsonProperty(PropertyName = "wastetypedatasource")]
        public string WasteTypeDataSource { get; set; }

        [JsonProperty(PropertyName = "wastetypemetadatasource")]
        public string WasteTypeMetadataSource { get; set; }

        [JsonProperty(PropertyName = "co2calculatordatasource")]
        public string CO2CalculatorDataSource { get; set; }

        [JsonProperty(PropertyName = "co2calculatormetadatasource")]
        public string CO2CalculatorMetadataSource { get; set; }

        [JsonProperty(PropertyName = "wastepickupmanagersdatasource")]
        public string WastePickupManagersDataSource { get; set; }

        [JsonProperty(PropertyName = "wastepickupmanagersmetadatasource")]
        public string WastePickupManagersMetadataSource { get; set; }

        [JsonProperty(PropertyName = "wastetyperecognitionconfigdatasource")]
        public string WasteTypeRecognitionConfigDataSource { get; set; }

        [JsonProperty(PropertyName = "wastetyperecognitionconfigmetadatasource")]
        public string WasteTypeRecognitionConfigMetadataSource { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        /// <summary>
        /// Same GeoLocatedPoint list shape as on SynoRioBannerItem.
        /// </summary>
        [JsonProperty(PropertyName = "geolocationpoints")]
        public List<GeoLocatedPoint> GeoLocationPoints { get; set; }

        /// <summary>
        /// Ids of the virtual card's custom data passed on to a provider's map.
        /// </summary>
        [JsonProperty(PropertyName = "custompropertieskeys")]
        public List<string> CustomPropertiesKeys { get; set; }
    }
}
