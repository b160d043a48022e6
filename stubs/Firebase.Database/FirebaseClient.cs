// Stand-in for Firebase.Database (FirebaseDatabase.net): each database address is one JSON tree,
// kept in the file firebase/<host>/<path>.json under the store folder (OBRALOR_STORES).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObraLor.Stubs;

namespace Firebase.Database
{
    public class FirebaseOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
    }

    public class FirebaseClient
    {
        static readonly object locker = new object();

        /// <summary>Raised after each write with the database file and the written path.</summary>
        internal static event Action<string, string> Changed;

        readonly Uri baseUri;

        /// <summary>
        /// The options, with their AuthTokenAsyncFactory, are ignored in this stub, while
        /// FirebaseDatabase.net calls that factory to add an auth token to each request.
        /// </summary>
        public FirebaseClient(string baseUrl, FirebaseOptions options = null)
        {
            baseUri = new Uri(baseUrl);
        }

        public ChildQuery Child(string resourceName) => new ChildQuery(this, resourceName);

        /// <summary>
        /// Reads and writes go to this local JSON file instead of to the database server over
        /// HTTPS, as FirebaseDatabase.net does.
        /// </summary>
        internal string FilePath => StoreFolder.PathOf("firebase", baseUri.Host, baseUri.AbsolutePath) + ".json";

        internal JToken Get(string[] segments)
        {
            lock (locker)
            {
                var file = FilePath;
                JToken node = null;
                if (File.Exists(file))
                    using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None })
                        node = JToken.ReadFrom(reader);
                foreach (var segment in segments)
                    node = (node as JObject)?[segment];
                return node;
            }
        }

        /// <summary>Writes value at the path; a null value removes the node.</summary>
        internal void Set(string[] segments, JToken value)
        {
            lock (locker)
            {
                var root = segments.Length == 0 ? value : Get(new string[0]) as JObject ?? new JObject();
                var node = root as JObject;
                foreach (var segment in segments.Take(segments.Length - 1))
                {
                    if (!(node[segment] is JObject next))
                        node[segment] = next = new JObject();
                    node = next;
                }
                if (segments.Length > 0 && value == null)
                    node.Remove(segments.Last());
                else if (segments.Length > 0)
                    node[segments.Last()] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, root?.ToString() ?? "null");
            }
            Changed?.Invoke(FilePath, "/" + string.Join("/", segments) + "/");
        }
    }

    public class FirebaseObject<T>
    {
        internal FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }

    public class FirebaseEvent<T> : FirebaseObject<T>
    {
        internal FirebaseEvent(string key, T obj) : base(key, obj)
        {
        }
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ContinueExceptionEventArgs<T> : EventArgs where T : Exception
    {
        public ContinueExceptionEventArgs(T exception)
        {
            Exception = exception;
        }

        public T Exception { get; }

        public bool IgnoreAndContinue { get; set; }
    }
}
