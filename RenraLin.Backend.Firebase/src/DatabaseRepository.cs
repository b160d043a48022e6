/*
 * Wraps a Firebase Realtime Database client so callers can read, write, delete and stream nodes
 * addressed as path or path/key; for example "users" with "42" reaches node users/42. Reads,
 * writes and deletes run inside Task.Run. A null path, or a blank path or key for writes and
 * deletes, returns an empty result or false without making a request. Stream errors go to
 * ExceptionHandler, which logs them through the optional logging service and keeps the
 * subscription alive.
 */
using Firebase.Database;
using Firebase.Database.Query;
using RenraLin.Backend.Firebase.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using RenraLin.Logging.Abstractions;
using System;
using System.Reactive.Linq;

namespace RenraLin.Backend.Firebase
{
    public class DatabaseRepository : IDatabaseRepository
    {
        readonly FirebaseClient _database;
        readonly ILoggingService _loggingService;

        public DatabaseRepository(string databaseEndpoint, string accessKey = null, ILoggingService loggingService = null)
        {
            if (string.IsNullOrEmpty(databaseEndpoint))
                throw new System.ArgumentNullException(nameof(databaseEndpoint));

            // A null key gives an unauthenticated client; otherwise every request gets the same
            // fixed token from the factory.
            if (accessKey == null)
            {
                _database = new FirebaseClient(databaseEndpoint);
            }
            else
            {
                _database = new FirebaseClient(
                    databaseEndpoint,
                    new FirebaseOptions
                    {
                       AuthTokenAsyncFactory = () => Task.FromResult(accessKey)
                    });
            }

            _loggingService = loggingService;
        }

        /// <summary>
        /// Reads the node at path, or at path/key when key is not blank, and deserializes it as T;
        /// a null path returns default(T) without a request.
        /// </summary>
        public async Task<T> GetItemAsync<T>(string path = "", string key = null, CancellationToken token = default(CancellationToken))
        {
            if (path == null)
                return default(T);
            
            // The token passed to Task.Run only stops the work from starting; once the request is
            // running, the token does not cancel it.
            return await Task.Run(async () =>
            {
                var childQuery = _database.Child(path);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    childQuery = childQuery.Child(key);
                }

                return await childQuery
                        .OnceSingleAsync<T>().ConfigureAwait(false);
            }, token);
        }

        /// <summary>
        /// Returns the child values under path; with orderBy "age" and equalTo "30", the query
        /// orders by age and keeps only children whose age equals 30.
        /// </summary>
        public async Task<IEnumerable<T>> GetItemsAsync<T>(string path = "", string orderBy = null, string equalTo = null, CancellationToken token = default(CancellationToken))
        {
            if (path == null)
                return Enumerable.Empty<T>();

            return await Task.Run(async () =>
            {
                IReadOnlyCollection<FirebaseObject<T>> items;

                var childQuery = _database.Child(path);
                // equalTo is applied only when orderBy is set, because the filter hangs off the
                // ordered query; without orderBy it is ignored.
                if(!string.IsNullOrWhiteSpace(orderBy))
                {
                    var orderQuery = childQuery.OrderBy(orderBy);
                    if (!string.IsNullOrWhiteSpace(equalTo))
                    {
                        items = await orderQuery.EqualTo(equalTo)
                            .OnceAsync<T>().ConfigureAwait(false);
                    }
                    else
                    {
                        items = await orderQuery
                            .OnceAsync<T>().ConfigureAwait(false);
                    }
                }
                else
                {
                    items = await childQuery
                        .OnceAsync<T>().ConfigureAwait(false);
                }

                return items.Select(e => e.Object);
            }, token);
        }

        /// <summary>
        /// Writes item at path or path/key with PutAsync, replacing what was there; a blank path
        /// returns false, and client errors propagate as exceptions rather than as false.
        /// </summary>
        public async Task<bool> SaveItemAsync<T>(string path, string key, T item, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            await Task.Run(async () =>
            {
                var childQuery = _database.Child(path);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    childQuery = childQuery.Child(key);
                }

                await childQuery
                        .PutAsync(item).ConfigureAwait(false);
            }, token);

            return true;
        }

        public IObservable<T> StreamItemAsync<T>(string path = "")
        {
            if (path == null)
                return Observable.Empty<T>();

            var query = _database.Child(path);

            // Each change under path is pushed as it arrives, and errors go to ExceptionHandler
            // instead of ending the stream.
            var observable = query.AsObservable<T>(ExceptionHandler<T>);

            return observable.Select(e => e.Object);
        }

        public async Task<bool> DeleteItemAsync(string path, string key, CancellationToken token = default)
        {
            // Both path and key are required, so a blank key can never delete the whole path.
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return false;

            await Task.Run(async () =>
                    await _database
                        .Child(path)
                        .Child(key)
                        .DeleteAsync()
                        .ConfigureAwait(false),
                    token);
            return true;
        }

        void ExceptionHandler<T>(object sender, ContinueExceptionEventArgs<FirebaseException> e)
        {
			// Only errors that are not ignored are logged, and only when a logging service was
			// given. Either way the stream stays open.
			if (!e.IgnoreAndContinue)
				_loggingService?.LogException(e.Exception);
			e.IgnoreAndContinue = true;
        }
    }
}
