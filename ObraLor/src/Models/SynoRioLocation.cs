/*
 * A geographic location read from JSON, holding country, region, province, city and coordinates.
 * The City setter splits the name on GlobalSettings.CITY_SEPARATORS and caches the pieces, which
 * CitySplitted returns. Id, ProvinceId and RegionId join the administrative names with a pipe into
 * hierarchical keys. Equality depends on coordinates alone, and Clone copies every stored field.
 */
using System;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class SynoRioLocation : IEquatable<SynoRioLocation>
    {
        private string _city = null;
        /// <summary>
        /// Cached split of City, refreshed by every City assignment.
        /// </summary>
        private string[] _citySplitted = null;

        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft uses the property name itself as the key.
        /// </summary>
        public string CountryCode { get; set; }

        [JsonProperty(PropertyName = "region")]
        public string Region { get; set; }

        [JsonProperty(PropertyName = "province")]
        public string Province { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                this._city = value;
                this._citySplitted = this._city?.Split(GlobalSettings.CITY_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "distancefromcenter")]
        public double? DistanceFromCenter { get; set; }

        public bool IsAddress { get; set; }

        public string Id
        {
            get
            {
                // Country is prefixed only when non-empty, and null parts join as empty text. So
                // Country "X", Region "R", Province null and City "C" give "X|R||C", and without a
                // country they give "R||C".
                if(!String.IsNullOrEmpty(this.Country))
                {
                    return this.Country + "|" + this.Region + "|" + this.Province + "|" + this.City;
                }

                return this.Region + "|" + this.Province + "|" + this.City;
            }
        }

        public string ProvinceId 
        {
            get
            {
                if (!String.IsNullOrEmpty(this.Country))
                {
                    return this.Country + "|" + this.Region + "|" + this.Province;
                }

                return this.Region + "|" + this.Province;
            }
        }

        public string RegionId
        {
            get
            {
                if (!String.IsNullOrEmpty(this.Country))
                {
                    return this.Country + "|" + this.Region;
                }

                // Without a country the key is just the region, with no separator, and a null
                // region becomes an empty string.
                return this.Region ?? "";
            }
        }

        public string[] CitySplitted
        {
            get
            {
                // Computes and caches the split only while the cache is still null; with a null
                // City the result stays null.
                return this._citySplitted = this._citySplitted ?? City?.Split(GlobalSettings.CITY_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public bool Equals(SynoRioLocation other)
        {
            // Names are ignored, so two locations with the same latitude and longitude are equal
            // even if their city or region differ.
            return other != null
                && this.Latitude == other.Latitude
                && this.Longitude == other.Longitude;
        }

        public SynoRioLocation Clone()
        {
            // Assigning City through its setter gives the copy its own freshly split array.
            return new SynoRioLocation()
            {
                Country = this.Country,
                CountryCode = this.CountryCode,
                Region = this.Region,
                Province = this.Province,
                City = this.City,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                DistanceFromCenter = this.DistanceFromCenter,
                IsAddress = this.IsAddress
            };
        }
    }
}
