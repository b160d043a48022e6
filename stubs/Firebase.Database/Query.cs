// Stand-in for Firebase.Database.Query (FirebaseDatabase.net): queries over the JSON tree of a
// FirebaseClient. AsObservable gives the current value, then the value again after each write
// made through any FirebaseClient at, above or below the path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Database.Query
{
    public abstract class FirebaseQuery
    {
        internal FirebaseQuery(FirebaseClient client, string[] segments)
        {
            Client = client;
            Segments = segments;
        }

        internal FirebaseClient Client { get; }

        internal string[] Segments { get; }

        /// <summary>Whether a child of the node belongs to the result; filters override it.</summary>
        internal virtual bool Selects(JToken child) => true;

        public Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            var node = Client.Get(Segments);
            var children = node is JObject o
                ? o.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value))
                : (node as JArray)?.Select((t, i) => new KeyValuePair<string, JToken>(i.ToString(), t)) ?? Enumerable.Empty<KeyValuePair<string, JToken>>();
            IReadOnlyCollection<FirebaseObject<T>> items = children
                .Where(c => c.Value.Type != JTokenType.Null && Selects(c.Value))
                .Select(c => new FirebaseObject<T>(c.Key, c.Value.ToObject<T>()))
                .ToList();
            return Task.FromResult(items);
        }

        public Task<T> OnceSingleAsync<T>() => Task.FromResult(Value<T>());

        /// <summary>
        /// Writes straight into the local FirebaseClient and completes at once, while
        /// FirebaseDatabase.net sends a PUT request to the database server.
        /// </summary>
        public Task PutAsync<T>(T obj)
        {
            Client.Set(Segments, obj == null ? null : JToken.FromObject(obj));
            return Task.CompletedTask;
        }

        public Task DeleteAsync()
        {
            Client.Set(Segments, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The exceptionHandler is never used here, while the library passes errors from its event
        /// stream to it so the caller can decide whether listening goes on.
        /// </summary>
        public IObservable<FirebaseEvent<T>> AsObservable<T>(EventHandler<ContinueExceptionEventArgs<FirebaseException>> exceptionHandler = null)
        {
            var path = "/" + string.Join("/", Segments) + "/";
            return Observable.Create<FirebaseEvent<T>>(observer =>
            {
                Action<string, string> onChange = (file, changed) =>
                {
                    if (file == Client.FilePath && (changed.StartsWith(path) || path.StartsWith(changed)))
                        observer.OnNext(new FirebaseEvent<T>(Segments.LastOrDefault(), Value<T>()));
                };
                FirebaseClient.Changed += onChange;
                observer.OnNext(new FirebaseEvent<T>(Segments.LastOrDefault(), Value<T>()));
                return () => FirebaseClient.Changed -= onChange;
            });
        }

        T Value<T>()
        {
            var node = Client.Get(Segments);
            return node == null || node.Type == JTokenType.Null ? default(T) : node.ToObject<T>();
        }
    }

    public class ChildQuery : FirebaseQuery
    {
        internal ChildQuery(FirebaseClient client, string path, string[] parent = null)
            : base(client, (parent ?? new string[0]).Concat(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray())
        {
        }

        public ChildQuery Child(string path) => new ChildQuery(Client, path, Segments);

        public OrderQuery OrderBy(string propertyName) => new OrderQuery(this, propertyName);
    }

    public class OrderQuery : FirebaseQuery
    {
        internal OrderQuery(FirebaseQuery parent, string propertyName) : base(parent.Client, parent.Segments)
        {
            PropertyName = propertyName;
        }

        internal string PropertyName { get; }

        public FilterQuery EqualTo(string value) => new FilterQuery(this, value);
    }

    /// <summary>Keeps the children whose ordered-by property is the string value.</summary>
    public class FilterQuery : FirebaseQuery
    {
        readonly string propertyName;
        readonly string value;

        internal FilterQuery(OrderQuery parent, string value) : base(parent.Client, parent.Segments)
        {
            propertyName = parent.PropertyName;
            this.value = value;
        }

        internal override bool Selects(JToken child) => ((child as JObject)?[propertyName] as JValue)?.Value as string == value;
    }
}
