/*
 * Holds one point read from JSON: a latitude, a longitude and a distance threshold, under
 * lower-case keys.
 */
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class GeoLocatedPoint
    {
        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "distancethreshold")]
        public double DistanceThreshold { get; set; }
    }
}
