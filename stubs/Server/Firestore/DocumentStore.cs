// Stand-in for Cloud Firestore's document store, with the server-side triggers that mark new messages on member channels
// and delete a deleted wall message's copies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Zalnevan.Server
{
    /// <summary>Firestore's documents, at slash paths ("channels/{ch}/messages/{msg}"). Every document write
    /// takes the next version number, so listeners can tell what came, changed or went since a version.</summary>
    public class DocumentStore
    {
        public enum WriteKind { Set, Update, Delete }

        public record Write(WriteKind Kind, string Path, JObject Data);

        private class Entry
        {
            public JObject Data;
            public long Version;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Entry> _documents = new Dictionary<string, Entry>();
        /// <summary>The version of the last write in each collection.</summary>
        private readonly Dictionary<string, long> _collectionVersions = new Dictionary<string, long>();
        private long _version;
        private TaskCompletionSource _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>The document's fields, or null when there is none.</summary>
        public JObject Get(string path)
        {
            lock (_lock)
                return _documents.TryGetValue(path, out var entry) ? (JObject)entry.Data.DeepClone() : null;
        }

        /// <summary>Writes the whole document.</summary>
        public void Set(string path, JObject data) => Commit(new[] { new Write(WriteKind.Set, path, data) });

        /// <summary>Writes the named fields of the document (dotted names reach into maps). As in Firestore, the
        /// document must exist (KeyNotFoundException otherwise).</summary>
        public void Update(string path, JObject fields) => Commit(new[] { new Write(WriteKind.Update, path, fields) });

        public void Delete(string path) => Commit(new[] { new Write(WriteKind.Delete, path, null) });

        /// <summary>The documents directly in a collection, as (path, fields).</summary>
        public List<(string Path, JObject Data)> List(string collectionPath)
        {
            lock (_lock)
                return InCollection(collectionPath).Select(d => (d.Key, (JObject)d.Value.Data.DeepClone())).ToList();
        }

        /// <summary>Applies the writes in order, all or none: an update of a document that does not exist by then
        /// throws KeyNotFoundException before anything is written.</summary>
        public void Commit(IReadOnlyList<Write> writes)
        {
            lock (_lock)
            {
                var exists = new Dictionary<string, bool>();
                foreach (var write in writes)
                {
                    var present = exists.TryGetValue(write.Path, out var known) ? known : _documents.ContainsKey(write.Path);
                    if (write.Kind == WriteKind.Update && !present)
                        throw new KeyNotFoundException("No document to update: " + write.Path);
                    exists[write.Path] = write.Kind != WriteKind.Delete;
                }
                foreach (var write in writes)
                    Apply(write);
                var changed = _changed;
                _changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                changed.SetResult();
            }
        }

        private void Apply(Write write)
        {
            _documents.TryGetValue(write.Path, out var entry);
            switch (write.Kind)
            {
                case WriteKind.Set:
                    Store(write.Path, (JObject)write.Data.DeepClone());
                    if (entry == null)
                        OnCreated(write.Path, write.Data);
                    break;
                case WriteKind.Update:
                    var data = (JObject)entry.Data.DeepClone();
                    foreach (var field in write.Data.Properties())
                        SetField(data, field.Name, field.Value.DeepClone());
                    Store(write.Path, data);
                    break;
                case WriteKind.Delete:
                    if (entry != null)
                    {
                        _documents.Remove(write.Path);
                        _collectionVersions[CollectionOf(write.Path)] = ++_version;
                        OnDeleted(write.Path);
                    }
                    break;
            }
        }

        private void Store(string path, JObject data)
        {
            _documents[path] = new Entry { Data = data, Version = ++_version };
            _collectionVersions[CollectionOf(path)] = _version;
        }

        private static void SetField(JObject data, string dottedName, JToken value)
        {
            var names = dottedName.Split('.');
            for (var i = 0; i < names.Length - 1; i++)
            {
                if (data[names[i]] is not JObject map)
                    data[names[i]] = map = new JObject();
                data = map;
            }
            data[names[^1]] = value;
        }

        /// <summary>What the Firestore trigger on new messages does: the channel's member-channel documents
        /// (members_channels/{user}/channels/{ch}, found by id or by their guid field) get the message's date as
        /// lastUpdate and its owner as lastMessageOwner.</summary>
        private void OnCreated(string path, JObject data)
        {
            var segments = path.Split('/');
            if (segments.Length != 4 || segments[0] != "channels" || segments[2] != "messages")
                return;
            var channel = segments[1];
            var targets = _documents.Where(d =>
            {
                var parts = d.Key.Split('/');
                return parts.Length == 4 && parts[0] == "members_channels" && parts[2] == "channels"
                    && (parts[3] == channel || (string)d.Value.Data["guid"] == channel);
            }).ToList();
            foreach (var target in targets)
            {
                var fields = (JObject)target.Value.Data.DeepClone();
                if (data["date"] != null)
                    fields["lastUpdate"] = data["date"].DeepClone();
                if (data["owner"] != null)
                    fields["lastMessageOwner"] = data["owner"].DeepClone();
                Store(target.Key, fields);
            }
        }

        /// <summary>What the backend does when a wall message is deleted: its copies in the wall's group channels
        /// (channels/{ch}/messages/{msg} for each ch in group_channels/{wall}/channels) are deleted too.</summary>
        private void OnDeleted(string path)
        {
            var segments = path.Split('/');
            if (segments.Length != 4 || segments[0] != "channels" || segments[2] != "messages")
                return;
            foreach (var group in InCollection($"group_channels/{segments[1]}/channels").ToList())
                Apply(new Write(WriteKind.Delete, $"channels/{group.Key.Split('/')[^1]}/messages/{segments[3]}", null));
        }

        private static string CollectionOf(string documentPath) => documentPath.Substring(0, documentPath.LastIndexOf('/'));

        private IEnumerable<KeyValuePair<string, Entry>> InCollection(string collectionPath)
        {
            return _documents.Where(d => CollectionOf(d.Key) == collectionPath);
        }

        public record Document(string Path, JObject Data, long Version);

        /// <summary>A collection query: fields equal to values, ordered by fields (documents without an ordered
        /// field are left out, ties go by path), starting after cursor values for the ordered fields, limited.
        /// Returns the collection's version with the result.</summary>
        public (long Version, List<Document> Documents) Query(string collectionPath, IList<(string Field, JToken Value)> where,
            IList<(string Field, bool Descending)> orderBy, JArray startAfter, int? limit)
        {
            lock (_lock)
            {
                var found = InCollection(collectionPath)
                    .Where(d => where.All(w => FieldOf(d.Value.Data, w.Field) is JToken v && Compare(v, w.Value) == 0))
                    .Where(d => orderBy.All(o => FieldOf(d.Value.Data, o.Field) != null))
                    .Select(d => new Document(d.Key, (JObject)d.Value.Data.DeepClone(), d.Value.Version))
                    .ToList();
                int Order(Document a, Document b)
                {
                    foreach (var (field, descending) in orderBy)
                    {
                        var c = Compare(FieldOf(a.Data, field), FieldOf(b.Data, field));
                        if (c != 0)
                            return descending ? -c : c;
                    }
                    var byPath = string.CompareOrdinal(a.Path, b.Path);
                    return orderBy.Count > 0 && orderBy[^1].Descending ? -byPath : byPath;
                }
                found.Sort(Order);
                if (startAfter != null)
                    found = found.Where(d => IsAfter(d.Data, orderBy, startAfter)).ToList();
                if (limit != null)
                    found = found.Take(limit.Value).ToList();
                return (CollectionVersion(collectionPath), found);
            }
        }

        private static bool IsAfter(JObject data, IList<(string Field, bool Descending)> orderBy, JArray cursor)
        {
            for (var i = 0; i < cursor.Count && i < orderBy.Count; i++)
            {
                var c = Compare(FieldOf(data, orderBy[i].Field), cursor[i]);
                if (c != 0)
                    return (orderBy[i].Descending ? -c : c) > 0;
            }
            return false;
        }

        private static JToken FieldOf(JObject data, string dottedName)
        {
            JToken value = data;
            foreach (var name in dottedName.Split('.'))
                value = (value as JObject)?[name];
            return value;
        }

        /// <summary>Firestore's value order: null, booleans, numbers, strings, then arrays and maps.</summary>
        private static int Compare(JToken a, JToken b)
        {
            int Rank(JToken t) => t.Type switch
            {
                JTokenType.Null => 0,
                JTokenType.Boolean => 1,
                JTokenType.Integer or JTokenType.Float => 2,
                JTokenType.String => 3,
                JTokenType.Array => 4,
                _ => 5
            };
            var rank = Rank(a).CompareTo(Rank(b));
            if (rank != 0)
                return rank;
            return Rank(a) switch
            {
                0 => 0,
                1 => ((bool)a).CompareTo((bool)b),
                2 => a.Type == JTokenType.Integer && b.Type == JTokenType.Integer ? ((long)a).CompareTo((long)b) : ((double)a).CompareTo((double)b),
                3 => string.CompareOrdinal((string)a, (string)b),
                _ => JToken.DeepEquals(a, b) ? 0 : string.CompareOrdinal(a.ToString(), b.ToString())
            };
        }

        public long CollectionVersion(string collectionPath)
        {
            lock (_lock)
                return _collectionVersions.TryGetValue(collectionPath, out var version) ? version : 0;
        }

        /// <summary>Returns once the collection was written after the given version, or when the time is up.</summary>
        public async Task WaitForChangeAsync(string collectionPath, long since, TimeSpan timeout, CancellationToken cancellation)
        {
            var timeUp = Task.Delay(timeout, cancellation);
            while (true)
            {
                Task changed;
                lock (_lock)
                {
                    if (CollectionVersion(collectionPath) > since)
                        return;
                    changed = _changed.Task;
                }
                if (await Task.WhenAny(changed, timeUp) == timeUp)
                {
                    cancellation.ThrowIfCancellationRequested();
                    return;
                }
            }
        }
    }
}
