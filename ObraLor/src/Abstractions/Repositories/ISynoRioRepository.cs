/*
 * Contract for storing and querying SynoRio items: add or update, delete, fetch all or by id, and
 * fetch by waste type within bounding coordinates with an optional filter and default custom data
 * config.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObraLor.Models;
using RenraLin.DTOs;

namespace ObraLor.Abstractions.Repositories
{
    public interface ISynoRioRepository
    {
        Task AddOrUpdateItemAsync(SynoRioItem item);

        Task DeleteItemAsync(SynoRioItem item);

        Task<IEnumerable<SynoRioItem>> GetAllItemsAsync();

        Task<IEnumerable<SynoRioItem>> GetItemsByTypeAndBoundingCoordinatesAsync(BoundingCoordinates coordinates,
            WasteType synoRioType, string filter = null, CustomDataConfig defaultCustomDataConfig = null);

        Task WarmUp();
        Task<SynoRioItem> GetItemByIdAsync(string id);
    }
}
