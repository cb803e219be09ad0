// Stand-in for Plugin.Firebase.Firestore: documents, queries and write batches kept by the Zalnevan server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Plugin.Firebase.Firestore
{
    public static class CrossFirebaseFirestore
    {
        public static IFirebaseFirestore Current { get; } = new FirebaseFirestore();
    }

    internal class FirebaseFirestore : IFirebaseFirestore
    {
        public ICollectionReference GetCollection(string collectionPath)
        {
            return new CollectionReference(CheckPath(collectionPath, 1));
        }

        public IDocumentReference GetDocument(string documentPath)
        {
            return new DocumentReference(CheckPath(documentPath, 0));
        }

        public IWriteBatch CreateBatch()
        {
            return new WriteBatch();
        }

        /// <summary>Collections have an odd number of segments, documents an even one; none may be empty.</summary>
        private static string CheckPath(string path, int parity)
        {
            var segments = (path ?? "").Split('/');
            if (segments.Any(string.IsNullOrEmpty) || segments.Length % 2 != parity)
                throw new ArgumentException("Invalid " + (parity == 1 ? "collection" : "document") + " path: " + path);
            return path;
        }
    }

    internal class DocumentReference : IDocumentReference
    {
        public string Id => Path.Substring(Path.LastIndexOf('/') + 1);
        public string Path { get; }

        internal DocumentReference(string path)
        {
            Path = path;
        }

        public async Task<IDocumentSnapshot<T>> GetDocumentSnapshotAsync<T>(Source source = Source.Default)
        {
            var answer = await FirebaseServer.PostAsync("fs/get", new JObject { ["path"] = Path });
            return new DocumentSnapshot<T>(this, answer["data"] as JObject);
        }
    }

    /// <summary>A query is immutable: each refinement returns a new one.</summary>
    internal class Query : IQuery
    {
        internal string CollectionPath { get; }
        private readonly JArray _where;
        private readonly JArray _orderBy;
        private readonly JArray _startAfter;
        private readonly int? _limit;

        internal Query(string collectionPath, JArray where = null, JArray orderBy = null, JArray startAfter = null, int? limit = null)
        {
            CollectionPath = collectionPath;
            _where = where ?? new JArray();
            _orderBy = orderBy ?? new JArray();
            _startAfter = startAfter;
            _limit = limit;
        }

        public IQuery WhereEqualsTo(string field, object value)
        {
            var where = new JArray(_where) { new JObject { ["field"] = field, ["value"] = FirestoreMapper.ToValue(value) } };
            return new Query(CollectionPath, where, _orderBy, _startAfter, _limit);
        }

        public IQuery OrderBy(string field, bool descending = false)
        {
            var orderBy = new JArray(_orderBy) { new JObject { ["field"] = field, ["descending"] = descending } };
            return new Query(CollectionPath, _where, orderBy, _startAfter, _limit);
        }

        public IQuery StartingAfter(params object[] fieldValues)
        {
            return new Query(CollectionPath, _where, _orderBy, new JArray(fieldValues.Select(FirestoreMapper.ToValue)), _limit);
        }

        public IQuery LimitedTo(int limit)
        {
            return new Query(CollectionPath, _where, _orderBy, _startAfter, limit);
        }

        internal JObject ToJson()
        {
            var json = new JObject { ["collection"] = CollectionPath, ["where"] = _where, ["orderBy"] = _orderBy };
            if (_startAfter != null)
                json["startAfter"] = _startAfter;
            if (_limit != null)
                json["limit"] = _limit.Value;
            return json;
        }

        /// <summary>
        /// source is ignored in this stub, so every call asks the server, where Firestore can
        /// answer Source.Cache from its local cache without going to the server.
        /// </summary>
        public async Task<IQuerySnapshot<T>> GetDocumentsAsync<T>(Source source = Source.Default)
        {
            var answer = await FirebaseServer.PostAsync("fs/query", ToJson());
            var documents = answer["docs"].Select(d => (IDocumentSnapshot<T>)new DocumentSnapshot<T>(new DocumentReference((string)d["path"]), (JObject)d["data"])).ToList();
            return new QuerySnapshot<T>(documents, documents.Select(d => new DocumentChange<T>(d, DocumentChangeType.Added)).ToList());
        }

        /// <summary>
        /// includeMetaDataChanges is not passed on to the listener here, unlike Firestore, which
        /// also reports metadata-only changes when it is true.
        /// </summary>
        public IDisposable AddSnapshotListener<T>(Action<IQuerySnapshot<T>> onChanged, Action<Exception> onError = null, bool includeMetaDataChanges = false)
        {
            return new SnapshotListener<T>(this, onChanged, onError);
        }
    }

    internal class CollectionReference : Query, ICollectionReference
    {
        internal CollectionReference(string path) : base(path)
        {
        }
    }

    internal class WriteBatch : IWriteBatch
    {
        private readonly JArray _writes = new JArray();
        private bool _committed;

        /// <summary>The object is read when the write is added, as the SDK does.</summary>
        public IWriteBatch SetData(IDocumentReference document, object data)
        {
            return Add("set", document, FirestoreMapper.ToFields(data));
        }

        /// <summary>Dotted names reach into maps.</summary>
        public IWriteBatch UpdateData(IDocumentReference document, Dictionary<object, object> data)
        {
            var fields = new JObject();
            foreach (var entry in data)
                fields[entry.Key.ToString()] = FirestoreMapper.ToValue(entry.Value);
            return Add("update", document, fields);
        }

        public IWriteBatch DeleteDocument(IDocumentReference document)
        {
            return Add("delete", document, null);
        }

        private IWriteBatch Add(string op, IDocumentReference document, JObject data)
        {
            if (_committed)
                throw new InvalidOperationException("A write batch can no longer be used after it was committed.");
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            _writes.Add(new JObject { ["op"] = op, ["path"] = document.Path, ["data"] = data });
            return this;
        }

        public Task CommitAsync()
        {
            if (_committed)
                throw new InvalidOperationException("A write batch can no longer be used after it was committed.");
            _committed = true;
            return FirebaseServer.PostAsync("fs/commit", new JObject { ["writes"] = _writes });
        }
    }
}
