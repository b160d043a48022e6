/*
 * Contract that loads one JSON resource as a single T, with the name and both sources optional.
 */
using System.Threading.Tasks;

namespace ObraLor.Abstractions.Repositories
{
    public interface IJsonResourceRepository<T> where T : class
    {
        Task<T> GetAsync(string jsonResourceName = null, string jsonResourceDataSource = null, string jsonResourceMetadataSource = null);
    }
}
