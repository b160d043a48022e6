// Stand-in for Google.Cloud.Firestore: each collection of a project is the JSON file
// firestore/<projectId>/<collection path>.json under the store folder (OBRALOR_STORES), an object
// of documents by id. Queries filter and order the documents here; stored dates read back as
// Timestamps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObraLor.Stubs;

namespace Google.Cloud.Firestore
{
    public sealed class FirestoreDb
    {
        readonly string projectId;

        FirestoreDb(string projectId)
        {
            this.projectId = projectId;
        }

        public static FirestoreDb Create(string projectId = null) => new FirestoreDb(projectId);

        public CollectionReference Collection(string path) => new CollectionReference(StoreFolder.PathOf("firestore", projectId, path) + ".json");

        /// <summary>Runs the callback, then applies the deletes it asked for.</summary>
        public async Task RunTransactionAsync(Func<Transaction, Task> callback, TransactionOptions options = null, CancellationToken cancellationToken = default)
        {
            var transaction = new Transaction();
            await callback(transaction);
            foreach (var document in transaction.Deletes)
                await document.DeleteAsync(cancellationToken: cancellationToken);
        }
    }

    public sealed class TransactionOptions
    {
    }

    public sealed class SetOptions
    {
    }

    public sealed class Precondition
    {
    }

    public sealed class Transaction
    {
        internal List<DocumentReference> Deletes { get; } = new List<DocumentReference>();

        public void Delete(DocumentReference documentReference) => Deletes.Add(documentReference);
    }

    public class Query
    {
        readonly CollectionReference collection;
        readonly Func<IEnumerable<DocumentSnapshot>, IEnumerable<DocumentSnapshot>> shape;

        internal Query(CollectionReference collection, Func<IEnumerable<DocumentSnapshot>, IEnumerable<DocumentSnapshot>> shape)
        {
            this.collection = collection ?? (CollectionReference)this;
            this.shape = shape;
        }

        /// <summary>Keeps the documents whose field at path exists and passes the test.</summary>
        Query Where(string path, Func<JToken, bool> test) =>
            new Query(collection, docs => shape(docs).Where(d => d.Data.SelectToken(path) is JToken field && field.Type != JTokenType.Null && test(field)));

        static JToken ToToken(object value) => value == null ? JValue.CreateNull() : JToken.FromObject(value);

        /// <summary>Compares two values of the same kind (numbers with numbers); null when they can't be compared.</summary>
        static int? Compare(JToken field, object value)
        {
            bool IsNumber(JToken t) => t.Type == JTokenType.Integer || t.Type == JTokenType.Float;
            var other = ToToken(value);
            if (!(field is JValue a) || !(other is JValue b) || (a.Type != b.Type && !(IsNumber(a) && IsNumber(b))))
                return null;
            return a.CompareTo(b);
        }

        static bool Equal(JToken field, object value) => Compare(field, value) == 0 || JToken.DeepEquals(field, ToToken(value));

        /// <summary>
        /// A field holding null never passes any filter here, so WhereEqualTo(path, null) finds
        /// nothing, while Firestore matches documents whose field is null.
        /// </summary>
        public Query WhereEqualTo(string path, object value) => Where(path, f => Equal(f, value));

        public Query WhereNotEqualTo(string path, object value) => Where(path, f => !Equal(f, value));

        public Query WhereLessThan(string path, object value) => Where(path, f => Compare(f, value) < 0);

        public Query WhereLessThanOrEqualTo(string path, object value) => Where(path, f => Compare(f, value) <= 0);

        public Query WhereGreaterThan(string path, object value) => Where(path, f => Compare(f, value) > 0);

        public Query WhereGreaterThanOrEqualTo(string path, object value) => Where(path, f => Compare(f, value) >= 0);

        public Query WhereArrayContains(string path, object value) => Where(path, f => f is JArray a && a.Any(e => Equal(e, value)));

        public Query WhereArrayContainsAny(string path, IEnumerable values) => Where(path, f => f is JArray a && a.Any(e => values.Cast<object>().Any(v => Equal(e, v))));

        public Query WhereIn(string path, IEnumerable values) => Where(path, f => values.Cast<object>().Any(v => Equal(f, v)));

        public Query WhereNotIn(string path, IEnumerable values) => Where(path, f => !values.Cast<object>().Any(v => Equal(f, v)));

        /// <summary>
        /// Values of different kinds count as equal in this ordering, while Firestore orders them
        /// by a fixed order of value types.
        /// </summary>
        public Query OrderBy(string path) =>
            new Query(collection, docs => shape(docs).Where(d => d.Data.SelectToken(path) != null).OrderBy(d => d.Data.SelectToken(path), Comparer<JToken>.Create((x, y) => Compare(x, y) ?? 0)));

        public Query OrderByDescending(string path) =>
            new Query(collection, docs => shape(docs).Where(d => d.Data.SelectToken(path) != null).OrderByDescending(d => d.Data.SelectToken(path), Comparer<JToken>.Create((x, y) => Compare(x, y) ?? 0)));

        public Task<QuerySnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new QuerySnapshot(shape(collection.Read().Properties().Select(p => new DocumentSnapshot(collection.Document(p.Name), (JObject)p.Value))).ToList()));
    }

    public sealed class CollectionReference : Query
    {
        static readonly object locker = new object();

        readonly string file;

        internal CollectionReference(string file) : base(null, docs => docs)
        {
            this.file = file;
        }

        internal JObject Read()
        {
            lock (locker)
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        internal void Write(Action<JObject> change)
        {
            lock (locker)
            {
                var documents = Read();
                change(documents);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, documents.ToString());
            }
        }

        public DocumentReference Document(string path) => new DocumentReference(this, path);

        /// <summary>Stores the data as a new document with a generated id.</summary>
        public async Task<DocumentReference> AddAsync(object documentData, CancellationToken cancellationToken = default)
        {
            var document = Document(Guid.NewGuid().ToString("N"));
            await document.SetAsync(documentData, cancellationToken: cancellationToken);
            return document;
        }
    }

    public sealed class DocumentReference
    {
        readonly CollectionReference parent;

        internal DocumentReference(CollectionReference parent, string id)
        {
            this.parent = parent;
            Id = id;
        }

        public string Id { get; }

        public Task<DocumentSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new DocumentSnapshot(this, parent.Read()[Id] as JObject));

        /// <summary>Replaces the whole document.</summary>
        public Task SetAsync(object documentData, SetOptions options = null, CancellationToken cancellationToken = default)
        {
            // The SetOptions argument is ignored, so the whole document is always replaced, while
            // with SetOptions.MergeAll the library merges the given fields into the stored
            // document.
            parent.Write(documents => documents[Id] = JObject.FromObject(documentData));
            return Task.CompletedTask;
        }

        public Task DeleteAsync(Precondition precondition = null, CancellationToken cancellationToken = default)
        {
            // The precondition is ignored here, while the library fails the delete when the
            // precondition is not met.
            parent.Write(documents => documents.Remove(Id));
            return Task.CompletedTask;
        }
    }

    public sealed class DocumentSnapshot
    {
        internal DocumentSnapshot(DocumentReference reference, JObject data)
        {
            Reference = reference;
            Data = data;
        }

        internal JObject Data { get; }

        public bool Exists => Data != null;

        public DocumentReference Reference { get; }

        public Dictionary<string, object> ToDictionary() => (Dictionary<string, object>)ToValue(Data);

        static object ToValue(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));
                case JArray a:
                    return a.Select(ToValue).ToList();
                case JValue v when v.Type == JTokenType.Date:
                    return new Timestamp((DateTime)v.Value);
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public sealed class QuerySnapshot : IEnumerable<DocumentSnapshot>
    {
        readonly List<DocumentSnapshot> documents;

        internal QuerySnapshot(List<DocumentSnapshot> documents)
        {
            this.documents = documents;
        }

        public IEnumerator<DocumentSnapshot> GetEnumerator() => documents.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct Timestamp
    {
        readonly DateTime dateTime;

        internal Timestamp(DateTime dateTime)
        {
            this.dateTime = dateTime.ToUniversalTime();
        }

        public DateTime ToDateTime() => dateTime;
    }
}
