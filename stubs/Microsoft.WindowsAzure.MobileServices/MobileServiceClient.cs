// Stand-in for Microsoft.WindowsAzure.MobileServices (Azure Mobile Apps client): each table of a
// backend is the JSON array file azure/<host>/<Table>.json under the store folder (OBRALOR_STORES);
// Where compiles the predicate and runs it over the rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObraLor.Stubs;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Only marks a property here, and no version is stored or checked, while the library sends the
    /// version for optimistic concurrency and reports a conflict when it is stale.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VersionAttribute : Attribute
    {
    }

    public interface IMobileServiceClient
    {
        IMobileServiceTable<T> GetTable<T>();
    }

    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Take(int count);
        Task<IEnumerable<T>> ToEnumerableAsync();
        Task<List<T>> ToListAsync();
    }

    public interface IMobileServiceTable<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        IMobileServiceTableQuery<T> Take(int count);
        Task<IEnumerable<T>> ToEnumerableAsync();
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
        Task DeleteAsync(T instance);
    }

    public class MobileServiceClient : IMobileServiceClient
    {
        readonly string host;

        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            // The handlers are ignored, while the library sends every request through them.
            host = new Uri(mobileAppUri).Host;
        }

        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(host, rows => rows);
    }

    /// <summary>A table, or a query over it: shape turns the stored rows into the query's rows.</summary>
    class MobileServiceTable<T> : IMobileServiceTable<T>, IMobileServiceTableQuery<T>
    {
        static readonly object locker = new object();

        readonly string host;
        readonly Func<IEnumerable<T>, IEnumerable<T>> shape;

        public MobileServiceTable(string host, Func<IEnumerable<T>, IEnumerable<T>> shape)
        {
            this.host = host;
            this.shape = shape;
        }

        string FilePath => StoreFolder.PathOf("azure", host, typeof(T).Name + ".json");

        static string IdOf(T item) => (string)typeof(T).GetProperty("Id").GetValue(item);

        List<T> Read()
        {
            lock (locker)
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(FilePath)) ?? new List<T>() : new List<T>();
        }

        Task Write(Action<List<T>> change)
        {
            lock (locker)
            {
                var rows = Read();
                change(rows);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(rows, Formatting.Indented));
            }
            return Task.CompletedTask;
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            // Runs the predicate locally over the rows, while the library translates the
            // expression into an OData query that the server evaluates.
            var test = predicate.Compile();
            // As on the server, a member read through a null (Tags.Contains with no Tags) is no match.
            return new MobileServiceTable<T>(host, rows => shape(rows).Where(r =>
            {
                try { return test(r); }
                catch (NullReferenceException) { return false; }
            }));
        }

        public IMobileServiceTableQuery<T> Take(int count) => new MobileServiceTable<T>(host, rows => shape(rows).Take(count));

        public Task<IEnumerable<T>> ToEnumerableAsync() => Task.FromResult<IEnumerable<T>>(shape(Read()).ToList());

        public Task<List<T>> ToListAsync() => Task.FromResult(shape(Read()).ToList());

        /// <summary>Adds the row, giving it a new Id when it has none.</summary>
        public Task InsertAsync(T instance)
        {
            if (string.IsNullOrEmpty(IdOf(instance)))
                typeof(T).GetProperty("Id").SetValue(instance, Guid.NewGuid().ToString("N"));
            return Write(rows => rows.Add(instance));
        }

        public Task UpdateAsync(T instance) => Write(rows =>
        {
            var index = rows.FindIndex(r => IdOf(r) == IdOf(instance));
            if (index < 0)
                throw new InvalidOperationException("No row with Id " + IdOf(instance));
            rows[index] = instance;
        });

        public Task DeleteAsync(T instance) => Write(rows => rows.RemoveAll(r => IdOf(r) == IdOf(instance)));
    }
}
