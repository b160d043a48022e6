// Stand-in for Xamarin.Forms.Maps' Geocoder, which asks the phone's map service: it answers from
// the table of places in places.txt (embedded). An address finds the places whose address holds
// it or whose town it names; a position finds the address of the nearest place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        static readonly Lazy<List<(string Town, string Address, Position Position)>> places = new Lazy<List<(string, string, Position)>>(() =>
        {
            using (var reader = new StreamReader(typeof(Geocoder).Assembly.GetManifestResourceStream("places.txt")))
                return reader.ReadToEnd().Split('\n')
                    .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                    .Select(line => line.Trim().Split('|'))
                    .Select(f => (f[0], f[1], new Position(double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture))))
                    .ToList();
        });

        static bool Holds(string text, string part) =>
            CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, part.Trim(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address) =>
            Task.FromResult<IEnumerable<Position>>(places.Value
                .Where(p => Holds(p.Address, address) || Holds(address, p.Town))
                .Select(p => p.Position)
                .ToList());

        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            // Distance on a flat map whose longitudes shrink with the cosine of the latitude.
            var cos = Math.Cos(position.Latitude * Math.PI / 180);
            var nearest = places.Value.OrderBy(p => Math.Pow(p.Position.Latitude - position.Latitude, 2) + Math.Pow((p.Position.Longitude - position.Longitude) * cos, 2)).First();
            return Task.FromResult<IEnumerable<string>>(new[] { nearest.Address });
        }
    }
}
