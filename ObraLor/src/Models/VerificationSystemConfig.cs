/*
 * JSON-bound settings for one verification system: its id, its endpoint and the id of an
 * associated virtual card provider. It also holds a disable flag and nullable flags stating
 * whether a photo, a virtual card login, geolocation or just a scan is required.
 */
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class VerificationSystemConfig
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty(PropertyName = "virtualcardproviderid")]
        public string VirtualCardProviderId { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "photoneeded")]
        public bool? PhotoNeeded { get; set; }

        [JsonProperty(PropertyName = "virtualcardloginneeded")]
        public bool? VirtualCardLoginNeeded { get; set; }

        [JsonProperty(PropertyName = "geolocationneeded")]
        public bool? GeoLocationNeeded { get; set; }

        [JsonProperty(PropertyName = "justscanneeded")]
        public bool? JustScanNeeded { get; set; }
    }
}
