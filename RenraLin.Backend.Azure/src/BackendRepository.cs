/*
 * Implements that contract over a Mobile Services table, getting the typed table from the client
 * only when it is first needed. Every public method first awaits GetTable and then builds a query
 * or a write on that table. Reads return the awaited results, and the write method picks insert or
 * update from the item's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;

using RenraLin.Backend.Azure.Abstractions;
using RenraLin.Backend.Azure.Models;
using RenraLin.Helpers;

namespace RenraLin.Backend.Azure
{
    public class BackendRepository<T> : IBackendRepository<T> where T : Entity
    {
        readonly AsyncLazy<IMobileServiceClient> _client;
        AsyncLazy<IMobileServiceTable<T>> _table;

        public BackendRepository(AsyncLazy<IMobileServiceClient> client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            // Table creation is handed to InitTable through AsyncLazy instead of being done here,
            // so the constructor does not await the client.
            _table = new AsyncLazy<IMobileServiceTable<T>>(InitTable);
        }

        async Task<IMobileServiceTable<T>> InitTable()
        {
            // The client must resolve before the table for T can be asked for, so table access
            // waits on client setup.
            var client = await _client.Task;
            return client.GetTable<T>();
        }

        async Task<IMobileServiceTable<T>> GetTable()
        {
            return await _table.Task;
        }

        public async Task<IEnumerable<T>> GetAllItemsAsync()
        {
            var table = await GetTable();
            return await table.ToEnumerableAsync();
        }

        public async Task<IEnumerable<T>> GetTopItemsAsync(int count)
        {
            var table = await GetTable();
            // Take adds a limit to the table query itself, so with count 5 and 20 rows only five
            // items come back.
            return await table.Take(count).ToEnumerableAsync();
        }

        public async Task<IEnumerable<T>> GetItemsByPredicate(Expression<Func<T, bool>> predicate)
        {
            var table = await GetTable();
            // The predicate is passed on as an expression, so Where can put it into the table
            // query rather than filtering in memory.
            return await table.Where(predicate).ToListAsync();
        }

        public async Task<IEnumerable<T>> GetTopItemsByPredicate(int count, Expression<Func<T, bool>> predicate)
        {
            var table = await GetTable();
            return await table.Where(predicate).Take(count).ToListAsync();
        }

        public async Task AddOrUpdateItemAsync(T item)
        {
            var table = await GetTable();

            // A null or empty Id marks the item as new, so it is inserted; any other Id is sent as
            // an update to the existing row.
            if (string.IsNullOrEmpty(item.Id))
                await table.InsertAsync(item);
            else
                await table.UpdateAsync(item);
        }

        public async Task DeleteItemAsync(T item)
        {
            var table = await GetTable();
            await table.DeleteAsync(item);
        }
    }
}
