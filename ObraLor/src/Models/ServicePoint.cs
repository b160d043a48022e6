/*
 * Location of a service point with a distance threshold, read from JSON under lowercase property
 * names.
 */
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class ServicePoint
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("distancethreshold")]
        public double DistanceThreshold { get; set; }
    }
}
