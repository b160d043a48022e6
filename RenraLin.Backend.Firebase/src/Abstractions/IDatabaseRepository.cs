/*
 * Declares the contract for a path-addressed database: single and filtered reads, keyed writes and
 * deletes, and a live stream. DatabaseRepository implements it over the Firebase Realtime Database
 * client, joining path and key as nested child nodes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenraLin.Backend.Firebase.Abstractions
{
    public interface IDatabaseRepository
    {
        Task<T> GetItemAsync<T>(string path = "", string key = null, CancellationToken token = default(CancellationToken));

        Task<IEnumerable<T>> GetItemsAsync<T>(string path = "", string orderBy = null,
            string equalTo = null,
            CancellationToken token = default(CancellationToken));

        Task<bool> SaveItemAsync<T>(string path, string key, T item, CancellationToken token = default(CancellationToken));

        System.IObservable<T> StreamItemAsync<T>(string path = "");

        Task<bool> DeleteItemAsync(string path, string key, CancellationToken token = default(CancellationToken));
    }
}
