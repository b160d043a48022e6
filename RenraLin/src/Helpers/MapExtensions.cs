/*
 * Xamarin.Forms.Maps helpers: moving a map to a region given by a center, a radius in kilometres
 * and optional degree padding; finding a pin by exact position; and converting a MapSpan into
 * BoundingCoordinates edges, wrapping longitude at the antimeridian.
 */
using System.Linq;
using RenraLin.DTOs;
using Xamarin.Forms.Maps;

namespace RenraLin.Helpers
{
    public static class MapExtensions
    {
        /// <summary>
        /// Returns the map for chaining; the region itself is built by the Position overload.
        /// </summary>
        public static Map MoveMapToRegion(this Map map, double latitude, double longitude, double distanceFromCenter, double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0)
        {
            var position = new Position(latitude, longitude);
            map.MoveMapToRegion(position, distanceFromCenter, latitudeDegreesOffset, longitudeDegreesOffset);
            return map;
        }
        
        public static MapSpan MoveMapToRegion(this Map map, Position position, double distanceFromCenter, double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0)
        {
            // The radius is in kilometres; the offsets are then added to the span's full degree
            // extents, so 0.5 extra latitude degrees adds 0.25 on each side of the center.
            var region = MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(distanceFromCenter));
            if (latitudeDegreesOffset != 0 || longitudeDegreesOffset != 0)
            {
                region = new MapSpan(position, region.LatitudeDegrees + latitudeDegreesOffset, region.LongitudeDegrees + longitudeDegreesOffset);
            }
            
            map.MoveToRegion(region);
            map.SetVisibleRegion(region);

            return region;
        }

        public static Pin SelectPin(this Map map, Position position)
        {
            // Position equality is exact on both coordinates; no match returns null.
            return map.Pins.FirstOrDefault(p => p.Position == position);
        }

        public static BoundingCoordinates CalculateBoundingCoordinates(this MapSpan region, double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0)
        {
            // Get Center of Map
            var center = region.Center;

            // Calculate North, South, East, West
            double halfDeltaLat = (region.LatitudeDegrees + latitudeDegreesOffset) / 2;
            // Offsets widen the full span, so each edge moves by half of them.
            double halfDeltaLon = (region.LongitudeDegrees + longitudeDegreesOffset) / 2;

            double north = center.Latitude + halfDeltaLat;
            double south = center.Latitude - halfDeltaLat;
            double west = center.Longitude - halfDeltaLon;
            double east = center.Longitude + halfDeltaLon;

            // Fixes for lat and lon wrapping
            if (west < -180)
            {
                // West past -180 wraps around: -182 becomes 178.
                west = 180 + (180 + west);
            }

            if (east > 180)
            {
                // Example: center longitude 179 with a 4-degree span gives east 181, which becomes
                // -179.
                east = east - 180 - 180;
            }


            return new BoundingCoordinates { Top = north, Left = west, Right = east, Bottom = south, CenterLat = center.Latitude, CenterLong = center.Longitude };
        }
    }
}
