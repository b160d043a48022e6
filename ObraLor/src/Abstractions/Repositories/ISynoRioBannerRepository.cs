/*
 * Contract that fetches active banner items for a localized value, as either the global set or the
 * local set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObraLor.Models;

namespace ObraLor.Abstractions.Repositories
{
    public interface ISynoRioBannerRepository
    {
        Task<IEnumerable<SynoRioBannerItem>> GetGlobalLocalizedActiveItemsAsync(string localizedValue);

        Task<IEnumerable<SynoRioBannerItem>> GetLocalizedActiveItemsAsync(string localizedValue);
    }
}
