// Stand-in for Xamarin.Essentials' Geocoding, which asks the phone's geocoder: a position gives the
// placemark of the nearest of a small table of Spanish towns (those of the Maps stand-in's
// places.txt), with their region and province named as the app's town list names them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Placemark
    {
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
        public string Locality { get; set; }
    }

    public static class Geocoding
    {
        static readonly (string Region, string Province, string City, double Latitude, double Longitude)[] towns =
        {
            ("Comunidad de Madrid", "Madrid", "Madrid", 40.4168, -3.7038),
            ("Cataluña", "Barcelona", "Barcelona", 41.3874, 2.1686),
            ("Comunidad Valenciana", "Valencia", "Valencia", 39.4699, -0.3763),
            ("Andalucía", "Sevilla", "Sevilla", 37.3891, -5.9845),
            ("Aragón", "Zaragoza", "Zaragoza", 41.6488, -0.8891),
            ("País Vasco", "Bizkaia", "Bilbao", 43.2630, -2.9350),
            ("Andalucía", "Málaga", "Málaga", 36.7196, -4.4214)
        };

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            // Distance on a flat map whose longitudes shrink with the cosine of the latitude.
            var cos = Math.Cos(latitude * Math.PI / 180);
            var nearest = towns.OrderBy(t => Math.Pow(t.Latitude - latitude, 2) + Math.Pow((t.Longitude - longitude) * cos, 2)).First();
            return Task.FromResult<IEnumerable<Placemark>>(new[]
            {
                new Placemark { AdminArea = nearest.Region, SubAdminArea = nearest.Province, Locality = nearest.City }
            });
        }
    }
}
