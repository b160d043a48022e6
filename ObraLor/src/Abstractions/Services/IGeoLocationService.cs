/*
 * Contract that resolves a latitude and longitude pair into a SynoRioLocation asynchronously.
 */
using System.Threading.Tasks;
using ObraLor.Models;

namespace ObraLor.Abstractions.Services
{
    public interface IGeoLocationService
    {
        Task<SynoRioLocation> GetLocationForPositionAsync(double latitude, double longitude);
    }
}
