/*
 * JSON-bound translation settings: a backend endpoint, an expiry value, a timeout and a disable
 * flag, with the numeric and boolean values nullable so that absent keys stay null.
 */
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class TranslationsConfig
    {
        [JsonProperty(PropertyName = "backendendpoint")]
        public string BackendEndpoint { get; set; }

        [JsonProperty(PropertyName = "expirein")]
        public double? ExpireIn { get; set; }

        [JsonProperty(PropertyName = "timeout")]
        public int? Timeout { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }
    }
}
