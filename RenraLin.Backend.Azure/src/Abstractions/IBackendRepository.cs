/*
 * Declares the asynchronous data-access contract for Entity-derived items: a single upsert call,
 * deletion, and reads of all items, the first count items, or items matching a predicate
 * expression, optionally capped.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using RenraLin.Backend.Azure.Models;

namespace RenraLin.Backend.Azure.Abstractions
{
    public interface IBackendRepository<T> where T : Entity
    {
        Task AddOrUpdateItemAsync(T item);
        Task DeleteItemAsync(T item);
        Task<IEnumerable<T>> GetAllItemsAsync();
        Task<IEnumerable<T>> GetTopItemsAsync(int count);
        Task<IEnumerable<T>> GetItemsByPredicate(Expression<Func<T, bool>> predicate);
        Task<IEnumerable<T>> GetTopItemsByPredicate(int count, Expression<Func<T, bool>> predicate);
    }
}
