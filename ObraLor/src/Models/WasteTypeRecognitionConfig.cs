/*
 * JSON-bound settings for waste type recognition: a provider name, a backend endpoint, disable and
 * debug flags and a correction threshold. It also holds a dictionary of WasteTypeMappingItem
 * entries keyed by string and a string-to-string preferences dictionary.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObraLor.Models
{
    public class WasteTypeRecognitionConfig
    {
        /// <summary>
        /// Unlike the other keys this one is capitalised. Newtonsoft matches names
        /// case-insensitively when reading, but writes "Provider" exactly as given.
        /// </summary>
        [JsonProperty(PropertyName = "Provider")]
        public string Provider { get; set; }

        [JsonProperty(PropertyName = "backendendpoint")]
        public string BackendEndpoint { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "debugmodeon")]
        public bool? DebugModeOn { get; set; }

        [JsonProperty(PropertyName = "correctionthreshold")]
        public int? CorrectionThreshold { get; set; }

        [JsonProperty(PropertyName = "wastetypemappings")]
        public Dictionary<string, WasteTypeMappingItem> WasteTypeMappings { get; set; }

        [JsonProperty(PropertyName = "preferences")]
        public Dictionary<string, string> Preferences { get; set; }
    }

    public class WasteTypeMappingItem
    {
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        /// <summary>
        /// A set, so repeated subcategory names in the JSON are kept once.
        /// </summary>
        [JsonProperty(PropertyName = "subcategories")]
        public HashSet<string> Subcategories { get; set; }
    }
}
