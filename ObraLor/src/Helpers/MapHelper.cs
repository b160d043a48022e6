/*
 * Extension helpers for a Xamarin.Forms.GoogleMaps Map: center it on a region, find a pin, compute
 * a region's edge coordinates, and open a web map with query parameters. The coordinate overload
 * of MoveMapToRegion builds a Position and delegates to the Position overload. It returns the map
 * for chaining, while the Position overload returns the span it applied. The same degree offsets
 * can be passed to MoveMapToRegion and to CalculateBoundingCoordinates, so the computed bounds
 * match the enlarged span.
 */
using ObraLor.Models;
using RenraLin.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;

namespace ObraLor.Helpers
{
    public static class MapHelper
    {
        public static Map MoveMapToRegion(this Map map,
            double latitude, double longitude, double distanceFromCenter,
            double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0, bool animate = false)
        {
            Position position = new Position(latitude, longitude);

            MoveMapToRegion(map, position, distanceFromCenter, latitudeDegreesOffset, longitudeDegreesOffset, animate);

            return map;
        }

        public static MapSpan MoveMapToRegion(this Map map,
            Position position, double distanceFromCenter,
            double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0, bool animate = false)
        {
            // distanceFromCenter is a radius in kilometres, so the span covers twice that distance
            // across.
            MapSpan mapSpan = MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(distanceFromCenter));

            // The offsets widen or narrow the span about the same center; for example, a span of
            // 0.18 latitude degrees with an offset of 0.02 becomes 0.20.
            if (latitudeDegreesOffset != 0 || longitudeDegreesOffset != 0)
            {
                mapSpan = new MapSpan(position, mapSpan.LatitudeDegrees + latitudeDegreesOffset, mapSpan.LongitudeDegrees + longitudeDegreesOffset);
            }

            map.MoveToRegion(mapSpan, animate);

            return mapSpan;
        }

        /// <summary>
        /// Opens a web map in the browser. The waste type id ("wasteTypeId") and the given values
        /// are added to the URL as query parameters. A failure goes to onException instead of
        /// being thrown.
        /// </summary>
        public static async Task OpenMap(string mapUrl, WasteType wasteType, Dictionary<string, string> parameters, Action<Exception> onException)
        {
            try
            {
                // Working on a copy keeps the wasteTypeId entry out of the caller's dictionary,
                // and a null dictionary is treated as empty.
                var values = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
                if (wasteType != null)
                    values["wasteTypeId"] = wasteType.Id;

                // Keys and values are percent-escaped and a null value becomes an empty string,
                // giving something like lang=pt&wasteTypeId=7.
                var query = string.Join("&", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value ?? "")));
                // The query is joined with "&" if mapUrl already has a "?", and with "?"
                // otherwise. An empty query leaves mapUrl unchanged. A null or malformed mapUrl
                // throws here or in the Uri constructor and goes to onException.
                var url = query.Length == 0 ? mapUrl : mapUrl + (mapUrl.Contains("?") ? "&" : "?") + query;

                await Xamarin.Essentials.Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception exception)
            {
                onException?.Invoke(exception);
            }
        }

        public static Pin SelectPin(this Map map, Position position)
        {
            // Matches on exact coordinate equality and returns null when no pin sits at that
            // position.
            return map.Pins.FirstOrDefault(p => p.Position == position);
        }

        public static BoundingCoordinates CalculateBoundingCoordinates(this MapSpan region,
        double latitudeDegreesOffset = 0, double longitudeDegreesOffset = 0)
        {
            Position center = region.Center;
            // Half the span in each direction from the center, including the same offsets
            // MoveMapToRegion may have added.
            double halfHeight = (region.LatitudeDegrees + latitudeDegreesOffset) / 2.0d;
            double halfWidth = (region.LongitudeDegrees + longitudeDegreesOffset) / 2.0d;

            double left = center.Longitude - halfWidth;
            double right = center.Longitude + halfWidth;
            double top = center.Latitude + halfHeight;
            double bottom = center.Latitude - halfHeight;

            // Longitudes that cross the antimeridian are wrapped: a left edge of -185 becomes 175
            // and a right edge of 190 becomes -170. Latitudes are not clamped, so top can exceed
            // 90.
            if (left < -180)
                left = 180 + (180 + left);
            if (right > 180)
                right = right - 180 - 180;

            return new BoundingCoordinates
            {
                Top = top,
                Left = left,
                Right = right,
                Bottom = bottom,
                CenterLat = center.Latitude,
                CenterLong = center.Longitude
            };
        }
    }
}
