/*
 * Contract that loads a named JSON array resource as items of a reference type T; every argument
 * is optional and defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObraLor.Abstractions.Repositories
{
    public interface IJsonArrayResourceRepository<T> where T:class
    {
        Task<IEnumerable<T>> GetAllItemsAsync(string jsonResourceName = null, string jsonResourceDataSource = null, string jsonResourceMetadataSource = null);

    }
}
