// Stand-in for the Position, Distance and MapSpan of Xamarin.Forms.Maps and, linked into that
// stand-in with GOOGLEMAPS defined, of Xamarin.Forms.GoogleMaps: the same values and region
// arithmetic (a span from a centre and a radius on a sphere of the Earth's mean radius).
using System;

#if GOOGLEMAPS
namespace Xamarin.Forms.GoogleMaps
#else
namespace Xamarin.Forms.Maps
#endif
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            Longitude = Math.Min(Math.Max(longitude, -180), 180);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is Position other && Latitude == other.Latitude && Longitude == other.Longitude;

        public override int GetHashCode() => Latitude.GetHashCode() * 397 ^ Longitude.GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            // A span never covers more than the whole globe.
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 90);
            LongitudeDegrees = Math.Min(longitudeDegrees, 180);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // The span is twice the radius: its arc on a great circle, in degrees, and for longitude
        // widened by the parallel's shrinking with latitude.
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / (2 * Math.PI * EarthRadiusKm) * 360;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
