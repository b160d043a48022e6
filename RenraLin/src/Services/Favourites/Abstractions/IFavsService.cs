/*
 * Async contract for storing favourite items wrapped in FavItem of a payload type T. It covers
 * adding one or many items, listing them, checking one, removing one by item or by id, and
 * clearing them all with an optional cancellation token. SetIsFav works on a list of items.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenraLin.Services.Favourites.Model;

namespace RenraLin.Services.Favourites.Abstractions
{
    public interface IFavsService<T>
    {
        Task<bool> AddFav(FavItem<T> item);

        Task<bool> AddFavs(IList<FavItem<T>> items);

        Task<List<FavItem<T>>> GetFavs();

        Task<bool> IsFav(FavItem<T> item);

        Task<bool> RemoveAllFavs(CancellationToken token = default);

        Task<bool> RemoveFav(FavItem<T> item);

        Task<bool> RemoveFav(string id);

        Task SetIsFav(IList<FavItem<T>> items);
    }
}
