/*
 * Declares document-store operations addressed by collection path and document key, with queries
 * narrowed by BaseFilter subclasses. FirestoreRepository implements it and turns each filter into
 * a Firestore where-clause.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenraLin.Backend.Firebase.Firestore.Filters;

namespace RenraLin.Backend.Firebase.Abstractions
{
    public interface IFirestoreRepository
    {
        Task<T> AddItemAsync<T>(string path, T item, CancellationToken token = default(CancellationToken));

        Task<T> GetItemAsync<T>(string path, string key, CancellationToken token = default(CancellationToken));

        Task<List<T>> GetItemsAsync<T>(string path,
            IEnumerable<BaseFilter> filters = null,
            string orderBy = null,
            bool isOrderDescending = false,
            CancellationToken token = default(CancellationToken));

        Task<bool> UpsertItemAsync<T>(string path, string key, T item, CancellationToken token = default(CancellationToken));

        Task<bool> DeleteItemAsync(string path, string key, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Implementations may refuse an empty filter set, as FirestoreRepository does, so that a
        /// call cannot clear a whole collection.
        /// </summary>
        Task<bool> DeleteItemsAsync(string path, IEnumerable<BaseFilter> filters, CancellationToken token = default);
    }
}
