/*
 * Coordinate pair with an optional distance from the centre.
 */
using System;

namespace ObraLor.DTOs
{
    public class Location : IEquatable<Location>
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? DistanceFromCenter { get; set; }

        /// <summary>
        /// Compares only latitude and longitude, with exact double equality; DistanceFromCenter is
        /// ignored.
        /// </summary>
        public bool Equals(Location other)
        {
            return other != null && Latitude == other.Latitude && Longitude == other.Longitude;
        }

        /// <summary>
        /// The copy leaves DistanceFromCenter null, so a clone loses that value.
        /// </summary>
        public Location Clone()
        {
            return new Location
            {
                Latitude = Latitude,
                Longitude = Longitude,
            };
        }
    }
}
