using System.Linq;
using System.Threading.Tasks;
using ObraLor.Abstractions.Services;
using ObraLor.Models;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ObraLor.Services.GeoLocationService))]
namespace ObraLor.Services
{
    /// <summary>
    /// Resolves a position to its town by reverse geocoding: the first placemark gives the region,
    /// province and city, kept at the position asked. Null when no placemark is found.
    /// </summary>
    public class GeoLocationService : IGeoLocationService
    {
        public async Task<SynoRioLocation> GetLocationForPositionAsync(double latitude, double longitude)
        {
            var placemark = (await Geocoding.GetPlacemarksAsync(latitude, longitude))?.FirstOrDefault();
            if (placemark == null)
                return null;

            return new SynoRioLocation()
            {
                Region = placemark.AdminArea,
                Province = placemark.SubAdminArea,
                City = placemark.Locality,
                Latitude = latitude,
                Longitude = longitude
            };
        }
    }
}
