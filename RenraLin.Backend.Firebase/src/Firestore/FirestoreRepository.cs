/*
 * Implements IFirestoreRepository on a FirestoreDb for one project, addressing documents by
 * collection path and document key. Models go in through ToFirestore and come out through ToModel,
 * so both directions share the JSON field names of T. Filtered reads and bulk deletes share
 * ApplyFilters, which chains one where-clause per BaseFilter. Blank paths or keys and null items
 * return default values, empty lists or false without a request, while errors from the Firestore
 * client propagate as exceptions.
 */
using System;
using RenraLin.Backend.Firebase.Abstractions;
using RenraLin.Logging.Abstractions;
using Google.Cloud.Firestore;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenraLin.Backend.Firebase.Firestore.Filters;

namespace RenraLin.Backend.Firebase.Firestore
{
    public class FirestoreRepository : IFirestoreRepository
    {
        /// <summary>
        /// Name of the environment variable from which Google client libraries load service-account
        /// credentials.
        /// </summary>
        const string GOOGLE_APPLICATION_ENV = "GOOGLE_APPLICATION_CREDENTIALS";

        readonly FirestoreDb _fireStoreDb;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Requires a credentials file and a project ID; the credentials reach the client only
        /// through the environment variable set below.
        /// </summary>
        public FirestoreRepository(string serviceAccountFilePath, string projectId, ILoggingService loggingService = null)
        {
            if (string.IsNullOrEmpty(serviceAccountFilePath))
                throw new ArgumentNullException(nameof(serviceAccountFilePath));
            if (string.IsNullOrEmpty(projectId))
                throw new ArgumentNullException(nameof(projectId));

            // This sets the variable for the whole process, and it must come before
            // FirestoreDb.Create, which reads default credentials from it.
            Environment.SetEnvironmentVariable(GOOGLE_APPLICATION_ENV, serviceAccountFilePath);

            _fireStoreDb = FirestoreDb.Create(projectId);

            _loggingService = loggingService;
        }

        public async Task<T> GetItemAsync<T>(string path, string key, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return default(T);
            var document = _fireStoreDb.Collection(path).Document(key);

            var snapshot = await document.GetSnapshotAsync(token).ConfigureAwait(false);

            // A missing document yields default(T), which is null for reference types, rather than
            // an exception.
            return !snapshot.Exists
                ? default(T)
                : snapshot.ToModel<T>();
        }

        /// <summary>
        /// Runs the filtered and optionally ordered collection query and maps each returned
        /// document to T; with no filters and no orderBy it reads the whole collection.
        /// </summary>
        public async Task<List<T>> GetItemsAsync<T>(string path,
            IEnumerable<BaseFilter> filters = null,
            string orderBy = null,
            bool isOrderDescending = false,
            CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(path))
                return new List<T>();

            var query = _fireStoreDb.Collection(path);
            var filteredQuery = ApplyFilters(query, filters);

            var orderedQuery = filteredQuery;

            // Ordering is added after the filters, and a blank orderBy adds no ordering.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                orderedQuery = isOrderDescending
                    ? filteredQuery.OrderByDescending(orderBy)
                    : filteredQuery.OrderBy(orderBy);
            }

            var snapshots = await orderedQuery.GetSnapshotAsync(token).ConfigureAwait(false);

            var items = new List<T>();
            foreach (var snapshot in snapshots)
            {
                if (snapshot.Exists)
                {
                    items.Add(snapshot.ToModel<T>());
                }
            }
            return items;
        }

        /// <summary>
        /// Chains the filters one after another, so all of them must hold, for example age &gt;= 18
        /// and city == "a". Null or empty filters leave the query unchanged.
        /// </summary>
        Query ApplyFilters(Query originalQuery, IEnumerable<BaseFilter> filters)
        {
            var filteredQuery = originalQuery;

            if (filters != null && filters.Any())
            {
                foreach (var filter in filters)
                {
                    filteredQuery = ApplyFilter(filteredQuery, filter);
                }
            }

            return filteredQuery;
        }

        /// <summary>
        /// Maps one filter subclass to its Firestore where-method: array-contains-any, in and
        /// not-in read Values, and all others read Value. A plain BaseFilter or any unlisted
        /// subclass throws ArgumentException.
        /// </summary>
        Query ApplyFilter(Query originalQuery, BaseFilter filter)
        {
            switch (filter)
            {
                case WhereArrayContainsFilter whereArrayContainsFilter:
                    return originalQuery.WhereArrayContains(whereArrayContainsFilter.FieldPath, whereArrayContainsFilter.Value);
                case WhereArrayContainsAnyFilter whereArrayContainsAny:
                    return originalQuery.WhereArrayContainsAny(whereArrayContainsAny.FieldPath, whereArrayContainsAny.Values);
                case WhereEqualToFilter whereEqualToFilter:
                    return originalQuery.WhereEqualTo(whereEqualToFilter.FieldPath, whereEqualToFilter.Value);
                case WhereGreaterThanFilter whereGreaterThanFilter:
                    return originalQuery.WhereGreaterThan(whereGreaterThanFilter.FieldPath, whereGreaterThanFilter.Value);
                case WhereGreaterThanOrEqualToFilter whereGreaterThanOrEqualToFilter:
                    return originalQuery.WhereGreaterThanOrEqualTo(whereGreaterThanOrEqualToFilter.FieldPath, whereGreaterThanOrEqualToFilter.Value);
                case WhereInFilter whereInFilter:
                    return originalQuery.WhereIn(whereInFilter.FieldPath, whereInFilter.Values);
                case WhereLessThanFilter whereLessThanFilter:
                    return originalQuery.WhereLessThan(whereLessThanFilter.FieldPath, whereLessThanFilter.Value);
                case WhereLessThanOrEqualToFilter whereLessThanOrEqualToFilter:
                    return originalQuery.WhereLessThanOrEqualTo(whereLessThanOrEqualToFilter.FieldPath, whereLessThanOrEqualToFilter.Value);
                case WhereNotEqualToFilter whereNotEqualToFilter:
                    return originalQuery.WhereNotEqualTo(whereNotEqualToFilter.FieldPath, whereNotEqualToFilter.Value);
                case WhereNotInFilter whereNotInFilter:
                    return originalQuery.WhereNotIn(whereNotInFilter.FieldPath, whereNotInFilter.Values);
                default:
                    throw new ArgumentException("Invalid filter");
            }
        }

        /// <summary>
        /// SetAsync replaces the whole document at path/key and creates it when missing, so fields
        /// absent from item are removed.
        /// </summary>
        public async Task<bool> UpsertItemAsync<T>(string path, string key, T item, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key) || item == null)
                return false;
            var document = _fireStoreDb.Collection(path).Document(key);

            await document.SetAsync(item.ToFirestore(), cancellationToken: token).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Lets Firestore generate the document ID, then reads the new document back so the
        /// returned T reflects what was stored; this costs a second request.
        /// </summary>
        public async Task<T> AddItemAsync<T>(string path, T item, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(path) || item == null)
                return default(T);
            var collection = _fireStoreDb.Collection(path);

            var document = await collection.AddAsync(item.ToFirestore(), token).ConfigureAwait(false);

            var snapshot = await document.GetSnapshotAsync(token).ConfigureAwait(false);

            return snapshot.ToModel<T>();
        }

        public async Task<bool> DeleteItemAsync(string path, string key, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(key))
                return false;

            var collection = _fireStoreDb.Collection(path);

            var document = collection.Document(key);

            // No existence check is made first; Firestore treats deleting a missing document as
            // success.
            await document.DeleteAsync(cancellationToken: token).ConfigureAwait(false);

            return true;
        }

        public async Task<bool> DeleteItemsAsync(string path, IEnumerable<BaseFilter> filters, CancellationToken token = default)
        {
            // Refuses a null or empty filter list, since the unfiltered query would match every
            // document and delete the whole collection.
            if (string.IsNullOrWhiteSpace(path) || filters == null || !filters.Any())
                return false;

            var query = _fireStoreDb.Collection(path);

            // Matching documents are found before the transaction starts, so the transaction only
            // carries the deletes.
            var querySnapshot = await ApplyFilters(query, filters).GetSnapshotAsync(token).ConfigureAwait(false);

            // All matched documents are deleted in one transaction, so either all deletions commit
            // or none do.
            await _fireStoreDb.RunTransactionAsync(transaction =>
            {
                foreach (var snapshot in querySnapshot)
                {
                    if (snapshot.Exists)
                    {
                        transaction.Delete(snapshot.Reference);
                    }
                }
                return Task.CompletedTask;
            }, cancellationToken: token);

            return true;
        }
    }
}
